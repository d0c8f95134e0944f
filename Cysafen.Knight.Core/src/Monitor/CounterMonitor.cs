/*
 * Samples one Windows performance counter, or the sum of all instances of a counter, once a second
 * on a thread-pool timer and keeps the last MaxSamples values. The constructor opens and primes
 * the counters and starts the timer. Sample runs on the timer thread and appends to a queue, and
 * ChartData reads the same queue from the caller's thread, so both lock it. When setup fails the
 * timer is never started, and ChartData returns the error text instead of data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.Monitor
{
    /// <summary>
    /// 性能计数器监视：创建后每秒采样一次，保留最近的样本，按图表格式输出。
    /// </summary>
    public class CounterMonitor
    {
        /// <summary>保留的样本数</summary>
        public const int MaxSamples = 60;

        /// <summary>
        /// Holds one entry for a named instance, or one per instance when a whole category is
        /// summed.
        /// </summary>
        private readonly List<PerformanceCounter> _counters = new List<PerformanceCounter>();
        private readonly Queue<KeyValuePair<DateTime, double>> _samples = new Queue<KeyValuePair<DateTime, double>>();
        private readonly double _scale;
        /// <summary>
        /// Set only when the constructor fails; a non-null value means no samples will ever be
        /// taken.
        /// </summary>
        private readonly string _error;
        /// <summary>
        /// Holding the timer in a field keeps it from being collected while the monitor lives.
        /// </summary>
        private readonly Timer _timer;

        /// <summary>
        /// 监视一个计数器
        /// </summary>
        /// <param name="category">计数器类别，如 Processor</param>
        /// <param name="counter">计数器名称，如 % Processor Time</param>
        /// <param name="instance">实例名；null 表示把该类别的全部实例相加，空串表示单实例类别</param>
        /// <param name="scale">样本乘以的系数（如字节换算成 KB）</param>
        public CounterMonitor(string category, string counter, string instance, double scale)
        {
            _scale = scale;
            try
            {
                if (!PerformanceCounterCategory.CounterExists(counter, category))
                {
                    throw new InvalidOperationException(string.Format("性能计数器 {0}\\{1} 不存在", category, counter));
                }
                // With a null instance the names are read only once, here, so instances that
                // appear later are not counted, and a category with no instances leaves every
                // sample at 0.
                string[] instances = instance != null ? new string[] { instance } : new PerformanceCounterCategory(category).GetInstanceNames();
                foreach (string name in instances)
                {
                    PerformanceCounter pc = new PerformanceCounter(category, counter, name, true);
                    // 速率类计数器第一次读数总是 0，先读一次作为起点
                    pc.NextValue();
                    _counters.Add(pc);
                }
                // The first sample comes one second after construction and then every second, so
                // 60 samples span roughly the last minute.
                _timer = new Timer(Sample, null, 1000, 1000);
            }
            catch (Exception ex)
            {
                _error = ex.Message;
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
            }
        }

        private void Sample(object state)
        {
            try
            {
                double value = 0;
                foreach (PerformanceCounter pc in _counters)
                {
                    // Example: two processor instances reading 30 and 50 add up to 80 before
                    // scaling.
                    value += pc.NextValue();
                }
                lock (_samples)
                {
                    _samples.Enqueue(new KeyValuePair<DateTime, double>(DateTime.Now, value * _scale));
                    // Dropping from the front keeps the newest MaxSamples values in time order.
                    while (_samples.Count > MaxSamples)
                    {
                        _samples.Dequeue();
                    }
                }
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
            }
        }

        /// <summary>
        /// 最近的样本：[{'Time':'HH:mm:ss','Value':0.00},...]；计数器不能读取时返回错误信息
        /// </summary>
        public string ChartData()
        {
            if (_error != null)
            {
                return _error;
            }
            StringBuilder builder = new StringBuilder();
            builder.Append("[");
            lock (_samples)
            {
                int i = 0;
                foreach (KeyValuePair<DateTime, double> sample in _samples)
                {
                    builder.Append("{");
                    builder.AppendFormat("'Time':'{0}',", sample.Key.ToString("HH:mm:ss"));
                    // Invariant culture keeps a dot as the decimal point on any locale; with scale
                    // 1/1024, a reading of 2048 prints as 2.00.
                    builder.AppendFormat("'Value':{0}", sample.Value.ToString("F2", CultureInfo.InvariantCulture));
                    builder.Append("}");
                    // The comma goes after every sample except the last, and an empty queue gives
                    // [].
                    if (++i < _samples.Count)
                    {
                        builder.Append(",");
                    }
                }
            }
            builder.Append("]");
            return builder.ToString();
        }
    }
}
