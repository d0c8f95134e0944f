/*
 * Runs inside the ASP.NET application domain and turns each connection's request into a worker
 * request for HttpRuntime.
 */
using System;
using System.Web;

namespace Cysafen.Knight.KnightServer
{
    /// <summary>
    /// 在 Web 应用程序域中的宿主：把每个连接上的请求交给 ASP.NET 运行时。
    /// </summary>
    public class Host : MarshalByRefObject
    {
        public void ProcessRequest(Connection conn)
        {
            try
            {
                // A null result means the client closed before finishing its headers, so there is
                // nothing to process.
                byte[] head = conn.ReadHeaders();
                if (head == null)
                {
                    conn.Close();
                    return;
                }
                // Request.Read finishes reading the body before HttpRuntime starts, and the
                // connection is closed by Request.EndOfRequest when the response is done.
                HttpRuntime.ProcessRequest(Request.Read(conn, head));
            }
            catch (Exception)
            {
                // Any parse or read failure closes the connection without sending a response.
                conn.Close();
            }
        }

        /// <summary>
        /// Web 应用程序域（停止服务时卸载）
        /// </summary>
        public AppDomain Domain
        {
            // Read through the remoting proxy, this returns the web domain, not the caller's, so
            // that domain can be unloaded on stop.
            get { return AppDomain.CurrentDomain; }
        }

        public override object InitializeLifetimeService()
        {
            // An infinite lease keeps the host alive between requests.
            return null;
        }
    }
}
