/*
 * Turns the header bytes from Connection into a SimpleWorkerRequest for ASP.NET and reads the body
 * named by Content-Length in full. Response status and headers are buffered until the first flush,
 * which writes them with Connection: close, and body bytes are written on each flush. EndOfRequest
 * closes the connection and then runs the runtime's callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace Cysafen.Knight.KnightServer
{
    /// <summary>
    /// 一个 HTTP 请求（在 Web 应用程序域中）：请求行和头部用 ByteParser 读出，正文按 Content-Length 读全；
    /// 应答经 Connection 写回，写完后关闭连接。
    /// </summary>
    internal class Request : SimpleWorkerRequest
    {
        private readonly Connection _conn;
        private readonly string _verb;
        private readonly string _rawUrl;
        private readonly string _protocol;
        private readonly string[] _knownHeaders;
        private readonly List<string[]> _unknownHeaders;
        private readonly byte[] _body;

        private string _status = "200 OK";
        private readonly StringBuilder _responseHeaders = new StringBuilder();
        private readonly MemoryStream _responseBody = new MemoryStream();
        private bool _headersSent;
        private EndOfSendNotification _endOfSend;
        private object _endOfSendData;

        /// <summary>
        /// The page is the path before the first '?', with leading slashes removed and URL-decoded,
        /// and the query is everything after it; "/InService.asmx?wsdl" gives page "InService.asmx"
        /// and query "wsdl". The null writer is fine because output goes through the overrides
        /// below.
        /// </summary>
        private Request(Connection conn, string verb, string rawUrl, string protocol, string[] knownHeaders, List<string[]> unknownHeaders, byte[] body)
            : base(HttpUtility.UrlDecode(rawUrl.Split('?')[0].TrimStart('/')), rawUrl.Contains("?") ? rawUrl.Substring(rawUrl.IndexOf('?') + 1) : string.Empty, null)
        {
            _conn = conn;
            _verb = verb;
            _rawUrl = rawUrl;
            _protocol = protocol;
            _knownHeaders = knownHeaders;
            _unknownHeaders = unknownHeaders;
            _body = body;
        }

        #region 读请求

        /// <summary>
        /// 从已读到的头部字节解析请求，再从连接读完正文
        /// </summary>
        public static Request Read(Connection conn, byte[] head)
        {
            ByteParser parser = new ByteParser(head);
            // The request line must split into at least three parts, or the indexing below throws
            // and Host closes the connection.
            string[] requestLine = parser.ReadLine().GetString().Split(' ');
            // Indexed by the worker request's known-header numbers, so missing headers stay null.
            string[] known = new string[RequestHeaderMaximum];
            List<string[]> unknown = new List<string[]>();
            for (ByteString line = parser.ReadLine(); line != null && !line.IsEmpty; line = parser.ReadLine())
            {
                string header = line.GetString();
                int i = header.IndexOf(':');
                // Lines without a colon, or starting with one, are skipped.
                if (i <= 0)
                    continue;
                string name = header.Substring(0, i).Trim();
                string value = header.Substring(i + 1).Trim();
                // A repeated known header keeps only its last value, while every unknown header is
                // kept in order.
                int index = GetKnownRequestHeaderIndex(name);
                if (index >= 0)
                    known[index] = value;
                else
                    unknown.Add(new string[] { name, value });
            }

            // Bytes after the blank line are the start of the body; for example a 500-byte head
            // ending its headers at offset 450 gives a 50-byte body.
            byte[] body = new byte[head.Length - parser.CurrentOffset];
            Array.Copy(head, parser.CurrentOffset, body, 0, body.Length);
            int length;
            // A missing or invalid Content-Length leaves length 0, so any extra bytes are dropped
            // below.
            int.TryParse(known[HeaderContentLength], out length);
            if (body.Length < length)
            {
                // A client sending Expect: 100-continue waits for this interim reply before
                // sending its body.
                if (string.Equals(known[HeaderExpect], "100-continue", StringComparison.OrdinalIgnoreCase))
                    conn.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                // With Content-Length 200 and 50 bytes already read, this asks for 150 more, and
                // fewer may come if the client closes.
                byte[] rest = conn.ReadBody(length - body.Length);
                Array.Resize(ref body, body.Length + rest.Length);
                // Appends the new bytes after the ones already read.
                Array.Copy(rest, 0, body, body.Length - rest.Length, rest.Length);
            }
            else if (body.Length > length)
            {
                // Bytes past Content-Length are discarded.
                Array.Resize(ref body, length);
            }
            return new Request(conn, requestLine[0], requestLine[1], requestLine[2], known, unknown, body);
        }

        public override string GetHttpVerbName()
        {
            return _verb;
        }

        public override string GetHttpVersion()
        {
            return _protocol;
        }

        public override string GetRawUrl()
        {
            return _rawUrl;
        }

        public override string GetRemoteAddress()
        {
            return _conn.RemoteIP;
        }

        public override int GetRemotePort()
        {
            return _conn.RemotePort;
        }

        public override string GetLocalAddress()
        {
            return _conn.LocalIP;
        }

        public override int GetLocalPort()
        {
            return _conn.LocalPort;
        }

        public override string GetKnownRequestHeader(int index)
        {
            // The runtime passes known-header indices, and null means the header was absent.
            return _knownHeaders[index];
        }

        public override string GetUnknownRequestHeader(string name)
        {
            foreach (string[] header in _unknownHeaders)
            {
                // Matching is case-insensitive, and the first header with that name wins.
                if (string.Equals(header[0], name, StringComparison.OrdinalIgnoreCase))
                    return header[1];
            }
            return null;
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            return _unknownHeaders.ToArray();
        }

        public override byte[] GetPreloadedEntityBody()
        {
            return _body;
        }

        public override bool IsEntireEntityBodyIsPreloaded()
        {
            // The body was read in full in Read, so the runtime takes it from
            // GetPreloadedEntityBody.
            return true;
        }

        #endregion

        #region 写应答

        public override void SendStatus(int statusCode, string statusDescription)
        {
            // Only recorded; it takes effect on the first flush, and a status set after that is
            // not sent.
            _status = statusCode + " " + statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            // Known headers are written by name into the same builder, so all headers go out
            // together.
            SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            _responseHeaders.Append(name).Append(": ").Append(value).Append("\r\n");
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            // Buffered in memory until FlushResponse.
            _responseBody.Write(data, 0, length);
        }

        /// <summary>
        /// 第一次写出时先写状态行和头部；应答没有给出长度时连接的关闭即为结束
        /// </summary>
        public override void FlushResponse(bool finalFlush)
        {
            // The status line and headers go out only once, so headers added after the first flush
            // are dropped.
            if (!_headersSent)
            {
                // Connection: close tells the client that the end of the connection marks the end
                // of the response when no length is given.
                _conn.Write(Encoding.UTF8.GetBytes("HTTP/1.1 " + _status + "\r\n" + _responseHeaders + "Connection: close\r\n\r\n"));
                _headersSent = true;
            }
            if (_responseBody.Length > 0)
            {
                _conn.Write(_responseBody.ToArray());
                // Emptied after each write, so the next flush sends only new bytes.
                _responseBody.SetLength(0);
            }
        }

        public override void EndOfRequest()
        {
            // The connection is closed before the runtime's callback runs.
            _conn.Close();
            if (_endOfSend != null)
                _endOfSend(this, _endOfSendData);
        }

        public override void SetEndOfSendNotification(EndOfSendNotification callback, object extraData)
        {
            // Stored until EndOfRequest, which is the only place it is called.
            _endOfSend = callback;
            _endOfSendData = extraData;
        }

        #endregion
    }
}
