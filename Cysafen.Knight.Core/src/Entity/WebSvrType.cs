/*
 * Selects which web server's sites a controller works with.
 */
namespace Cysafen.Knight.Entity
{
    /// <summary>
    /// Web服务器类型
    /// </summary>
    public enum WebSvrType
    {
        IIS,
        Apache,
        Nginx
    }
}
