/*
 * Turns a database backup request into a timed backup task of type 1, which time_Elapsed routes to
 * the database backup. Requests without a database name or backup path are rejected.
 */
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.Database
{
    /// <summary>
    /// 数据库自动备份任务
    /// </summary>
    public static class DataBackup
    {
        /// <summary>
        /// 把数据库备份任务加入定时备份列表，任务名为数据库名
        /// </summary>
        public static bool CreateTask(DBBackupInfo model)
        {
            if (string.IsNullOrEmpty(model.DbName) || string.IsNullOrEmpty(model.BakPath))
            {
                return false;
            }
            return new Backup().InsertBackup(new TimingBackupInfo
            {
                Name = model.DbName,
                Type = 1,
                DbType = model.DbType,
                DbName = model.DbName,
                ToPath = model.BakPath,
                StartTime = model.StartTime,
                Cycle = model.Cycle
            });
        }
    }
}
