namespace Cysafen.Knight.Main4.KnightUserControls.SiteManager
{
    /// <summary>
    /// 站点操作控件，站点编辑窗体持有它
    /// </summary>
    public class OperControl
    {
    }
}
