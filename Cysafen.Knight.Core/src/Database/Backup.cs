/*
 * Stores timed backup tasks and runs the ones that are due. KnightTimer starts one timer that
 * calls time_Elapsed every minute. Each run reads the tasks from KnightConfig, backs up a database
 * or a folder, and writes the task back as done with its next start time. A task whose backup
 * fails is left unchanged and is tried again on the next tick.
 */
using System;
using System.IO;
using System.Timers;
using Cysafen.Knight.Core.Files;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.Database
{
    /// <summary>
    /// 定时备份：添加任务，执行到期的任务
    /// </summary>
    public class Backup
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// 添加备份任务（未备份、启用）
        /// </summary>
        public bool InsertBackup(TimingBackupInfo model)
        {
            // IsBackup 1 is the not-yet-run state; time_Elapsed sets 2 after a successful backup.
            model.IsBackup = 1;
            model.State = 0;
            return new KnightConfig.KnightConfig().AddBackup(model);
        }

        /// <summary>
        /// 执行所有到期的任务：启用的、时间已到的、未备份过或按周期重复的。数据库备份为 ToPath 下的
        /// “任务名_时间”，文件夹备份为同名的 zip；成功后标记为已备份，周期任务的时间推到下一次
        /// </summary>
        public static void time_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Timer ticks arrive on pool threads and can overlap when a backup runs longer than a
            // minute, so the lock makes them run one after another.
            lock (_lock)
            {
                KnightConfig.KnightConfig config = new KnightConfig.KnightConfig();
                DateTime now = DateTime.Now;
                foreach (TimingBackupInfo task in config.GetBackUpList(-1, -1, 0, -1))
                {
                    // A one-off task (Cycle 0 or less) that already ran stays skipped for good.
                    if (task.StartTime > now || (task.IsBackup == 2 && task.Cycle <= 0))
                    {
                        continue;
                    }
                    string name = task.Name + "_" + now.ToString("yyyyMMddHHmmss");
                    bool ok = task.Type == 1
                        ? DataBaseController.GetInstance(task.DbType).DataBaseBak(task.DbName, Path.Combine(task.ToPath, name), false)
                        : FileBak.fileBak(name, task.FromPath, task.ToPath);
                    if (!ok)
                    {
                        continue;
                    }
                    task.IsBackup = 2;
                    // Advances by whole cycles past now, e.g. a daily task due yesterday at 02:00,
                    // checked at 10:00 today, moves to today 02:00 and then to tomorrow 02:00.
                    while (task.Cycle > 0 && task.StartTime <= now)
                    {
                        task.StartTime = task.StartTime.AddDays(task.Cycle);
                    }
                    config.UpdateBackupInfo(task);
                }
            }
        }
    }

    /// <summary>
    /// 每分钟检查一次到期备份任务的定时器
    /// </summary>
    public static class KnightTimer
    {
        private static Timer _timer;

        /// <summary>
        /// 开启自动备份（已开启时不重复开启）
        /// </summary>
        public static void Start()
        {
            lock (typeof(KnightTimer))
            {
                if (_timer == null)
                {
                    _timer = new Timer(60000);
                    _timer.Elapsed += Backup.time_Elapsed;
                    _timer.Start();
                }
            }
        }
    }
}
