using System;

namespace Cysafen.Knight.Entity
{
    /// <summary>
    /// 数据库自动备份任务
    /// </summary>
    public class DBBackupInfo
    {
        /// <summary>数据库类型</summary>
        public DatabaseType DbType { get; set; }
        /// <summary>数据库名</summary>
        public string DbName { get; set; }
        /// <summary>备份存放的文件夹</summary>
        public string BakPath { get; set; }
        /// <summary>第一次备份的时间</summary>
        public DateTime StartTime { get; set; }
        /// <summary>间隔天数，0 表示只备份一次</summary>
        public int Cycle { get; set; }
    }
}
