/*
 * Wraps an accepted socket in the service's domain and is passed to the web domain by reference,
 * so every read and write there becomes a call back into this object. Host reads the headers
 * through it, Request reads the rest of the body and writes the response, and the connection is
 * closed when the request ends or fails.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Cysafen.Knight.KnightServer
{
    /// <summary>
    /// 一个客户端连接（在服务的程序域中），Web 应用程序域中的请求通过它读写。
    /// </summary>
    public class Connection : MarshalByRefObject
    {
        private readonly Socket _socket;

        public Connection(Socket socket)
        {
            _socket = socket;
        }

        public string RemoteIP
        {
            // Casts to IPEndPoint, which holds for TCP sockets over IP.
            get { return ((IPEndPoint)_socket.RemoteEndPoint).Address.ToString(); }
        }

        public int RemotePort
        {
            get { return ((IPEndPoint)_socket.RemoteEndPoint).Port; }
        }

        public string LocalIP
        {
            get { return ((IPEndPoint)_socket.LocalEndPoint).Address.ToString(); }
        }

        public int LocalPort
        {
            get { return ((IPEndPoint)_socket.LocalEndPoint).Port; }
        }

        /// <summary>
        /// 读到空行（头部结束）为止，返回已收到的全部字节（可能含正文的开头）；连接在此之前关闭时返回null
        /// </summary>
        public byte[] ReadHeaders()
        {
            // Collects everything received, because one receive may end mid-line or run past the
            // blank line.
            MemoryStream data = new MemoryStream();
            byte[] buffer = new byte[8192];
            int n;
            while ((n = _socket.Receive(buffer)) > 0)
            {
                data.Write(buffer, 0, n);
                // The whole accumulated buffer is decoded each time, so a terminator split across
                // two receives is still found.
                string text = Encoding.ASCII.GetString(data.GetBuffer(), 0, (int)data.Length);
                // Bare-LF line endings are accepted as well as CRLF, and the returned bytes may
                // already include part of the body.
                if (text.Contains("\r\n\r\n") || text.Contains("\n\n"))
                    return data.ToArray();
            }
            // The peer closed before any blank line arrived.
            return null;
        }

        /// <summary>
        /// 读正文的其余部分（count 字节，连接关闭时为已收到的部分）
        /// </summary>
        public byte[] ReadBody(int count)
        {
            // count must not be negative, or the allocation throws.
            byte[] body = new byte[count];
            int done = 0, n;
            // Loops because one receive can return fewer bytes than requested.
            while (done < count && (n = _socket.Receive(body, done, count - done, SocketFlags.None)) > 0)
                done += n;
            if (done < count)
                Array.Resize(ref body, done);
            return body;
        }

        public void Write(byte[] data)
        {
            _socket.Send(data);
        }

        public void Close()
        {
            try
            {
                // Shutdown can throw if the peer already disconnected; that is ignored so Close
                // still runs.
                _socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            _socket.Close();
        }

        public override object InitializeLifetimeService()
        {
            // A null lease keeps the remote object alive for as long as the proxy in the web
            // domain uses it.
            return null;
        }
    }
}
