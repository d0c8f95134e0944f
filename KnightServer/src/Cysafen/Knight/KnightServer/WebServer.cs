/*
 * Serves HTTP as a Windows service by accepting TCP connections on the configured port and handing
 * each one to an ASP.NET host that lives in its own application domain. OnStart builds the host
 * and the listening socket, then starts a background accept loop. Each accepted client is served
 * on a thread-pool thread. All of those threads share _host, which is replaced under a lock when
 * ASP.NET unloads its domain. OnStop closes the socket, which ends the accept loop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading;
using System.Web.Hosting;

namespace Cysafen.Knight.KnightServer
{
    /// <summary>
    /// Windows 服务 WebServer：在 Config 的端口上用 HTTP/1.1 提供内部 Web 服务（Config.GetRootPath() 的 ASP.NET 应用）；
    /// 设置了限制IP时，其它地址的连接不作应答直接关闭。
    /// </summary>
    public class WebServer : ServiceBase
    {
        private Socket _socket;
        private Host _host;
        private string _limitIP;

        public WebServer()
        {
            ServiceName = "WebServer";
        }

        #region 服务

        protected override void OnStart(string[] args)
        {
            _limitIP = Config.GetLimitIP();
            _host = CreateHost();
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _socket.Bind(new IPEndPoint(IPAddress.Any, Config.GetPortNumber()));
            // The backlog holds up to 100 pending connections. The accept thread must start only
            // after Listen, or Accept would throw at once and the loop would end without serving
            // anything.
            _socket.Listen(100);
            Thread th = new Thread(Listen);
            th.IsBackground = true;
            th.Start();
        }

        protected override void OnStop()
        {
            _socket.Close();
            try
            {
                // If ASP.NET has already unloaded this domain itself, Unload throws
                // AppDomainUnloadedException, which is deliberately ignored.
                AppDomain.Unload(_host.Domain);
            }
            catch (AppDomainUnloadedException)
            {
            }
        }

        /// <summary>
        /// 在 Web 应用程序的程序域中创建宿主；目录以分隔符结尾，程序域的 BaseDirectory 也就如 IIS 下一样以它结尾
        /// </summary>
        private static Host CreateHost()
        {
            string root = Config.GetRootPath().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", root);
        }

        #endregion

        #region 连接

        private void Listen()
        {
            try
            {
                while (true)
                {
                    // Accept blocks until a client arrives. Each client is queued to the thread
                    // pool so that a slow request never holds up the next Accept.
                    ThreadPool.QueueUserWorkItem(Serve, _socket.Accept());
                }
            }
            catch (Exception)
            {
                // 停止服务时关闭了监听
            }
        }

        private void Serve(object state)
        {
            Socket client = (Socket)state;
            try
            {
                if (!string.IsNullOrEmpty(_limitIP) && ((IPEndPoint)client.RemoteEndPoint).Address.ToString() != _limitIP)
                {
                    client.Close();
                    return;
                }
                Connection conn = new Connection(client);
                // The reference is copied so that, after a failure, the lock can tell whether
                // another thread already replaced this host. Only the first thread to see the dead
                // host creates a new one; later threads reuse it.
                Host host = _host;
                try
                {
                    host.ProcessRequest(conn);
                }
                catch (AppDomainUnloadedException)
                {
                    // ASP.NET 在 Web.config 或 bin 改动后卸载了它的程序域：重新创建宿主
                    lock (this)
                    {
                        if (_host == host)
                            _host = CreateHost();
                    }
                    // The retry runs once only. If it fails as well, the outer catch closes the
                    // client and logs the message.
                    _host.ProcessRequest(conn);
                }
            }
            catch (Exception ex)
            {
                client.Close();
                // EventLog here is the ServiceBase property, so the entry is written under this
                // service's ServiceName.
                EventLog.WriteEntry(ex.Message, EventLogEntryType.Error);
            }
        }

        #endregion
    }
}
