namespace Cysafen.Knight.Entity
{
    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum DatabaseType
    {
        MsSql,
        MySql
    }
}
