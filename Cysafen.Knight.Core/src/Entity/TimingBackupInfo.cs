using System;

namespace Cysafen.Knight.Entity
{
    /// <summary>
    /// 定时备份任务
    /// </summary>
    public class TimingBackupInfo
    {
        /// <summary>编号</summary>
        public int Id { get; set; }
        /// <summary>任务名，备份文件以它开头</summary>
        public string Name { get; set; }
        /// <summary>备份什么：1 数据库，2 文件夹</summary>
        public int Type { get; set; }
        /// <summary>数据库类型（Type 为 1 时）</summary>
        public DatabaseType DbType { get; set; }
        /// <summary>数据库名（Type 为 1 时）</summary>
        public string DbName { get; set; }
        /// <summary>要备份的文件夹（Type 为 2 时）</summary>
        public string FromPath { get; set; }
        /// <summary>备份存放的文件夹</summary>
        public string ToPath { get; set; }
        /// <summary>（下次）备份时间</summary>
        public DateTime StartTime { get; set; }
        /// <summary>间隔天数，0 表示只备份一次</summary>
        public int Cycle { get; set; }
        /// <summary>1 未备份，2 已备份</summary>
        public int IsBackup { get; set; }
        /// <summary>0 启用，1 停用</summary>
        public int State { get; set; }
    }
}
