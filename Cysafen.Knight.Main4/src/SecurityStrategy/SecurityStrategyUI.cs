namespace Cysafen.Knight.Main4.KnightUserControls.SecurityStrategy
{
    /// <summary>
    /// 安全策略界面
    /// </summary>
    public class SecurityStrategyUI
    {
        /// <summary>
        /// 刷新安全策略操作日志的方法，IP黑白名单窗体添加或删除之后调用
        /// </summary>
        public delegate void GetLogsHandler();
    }
}
