/*
 * Checks whether a TCP listener on any local address uses a port; UDP sockets and connections
 * without a listener are not counted.
 */
using System.Net.NetworkInformation;

namespace Cysafen.Knight.Core
{
    /// <summary>
    /// 常用系统检测
    /// </summary>
    public class CommonCommand
    {
        /// <summary>
        /// 端口是否被占用（本机有 TCP 监听在该端口）
        /// </summary>
        public static bool IsPortUsed(int port)
        {
            foreach (global::System.Net.IPEndPoint point in IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners())
            {
                if (point.Port == port)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
