/*
 * Sets up log4net once per process, on the first GetInstance call, with a single file appender
 * writing log-file.txt in the program directory, and then hands out named loggers. The lock and
 * the static flag make sure concurrent first calls set up only one appender.
 */
using System;
using System.IO;

namespace Cysafen.Knight.Core
{
    /// <summary>
    /// log4net 日志：写到程序目录下的 log-file.txt（InnerService 的 Common.SendLog 读取它）。
    /// </summary>
    public class Log
    {
        private static bool _configured;
        private static readonly object _lock = new object();

        public static log4net.ILog GetInstance(Type type)
        {
            lock (_lock)
            {
                if (!_configured)
                {
                    log4net.Appender.FileAppender appender = new log4net.Appender.FileAppender();
                    appender.File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log-file.txt");
                    appender.AppendToFile = true;
                    appender.Encoding = global::System.Text.Encoding.Default;
                    // MinimalLock opens the file only for each write, so another process can read
                    // the log between writes.
                    appender.LockingModel = new log4net.Appender.FileAppender.MinimalLock();
                    appender.Layout = new log4net.Layout.PatternLayout("%date [%thread] %-5level %logger - %message%newline");
                    ((log4net.Layout.PatternLayout)appender.Layout).ActivateOptions();
                    appender.ActivateOptions();
                    // Configuring this assembly's repository with the appender attaches it to the
                    // root logger, so every logger from GetLogger writes through it.
                    log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(Log).Assembly), appender);
                    _configured = true;
                }
            }
            return log4net.LogManager.GetLogger(type);
        }
    }
}
