/*
 * Runs the server's WebServer service in-process on a free loopback port and talks to it over raw
 * HTTP and TCP. Start writes KnightServer.cfg beside the server assembly and then calls OnStart
 * through reflection. Dispose calls OnStop and puts the earlier config back. Soap posts a
 * hand-built SOAP 1.1 envelope and returns the body even on error statuses, so faults can be
 * checked. One test covers the header credentials; the other checks that a client outside LimitIP
 * is cut off without a reply.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using Cysafen.Knight.KnightServer;
using Xunit;

namespace Knight.Tests
{
    /// <summary>
    /// KnightServer 的 WebServer 服务：在空闲端口上启动，经 SOAP 调用内部 Web 服务 ResourcesCenter。
    /// </summary>
    public class WebServerTests : IDisposable
    {
        /// <summary>
        /// The server reads its settings from this file next to its own assembly.
        /// </summary>
        private readonly string _cfg = Path.Combine(Path.GetDirectoryName(typeof(WebServer).Assembly.Location), "KnightServer.cfg");
        private readonly string _saved;
        private readonly int _port;
        private readonly WebServer _server = new WebServer();

        public WebServerTests()
        {
            _saved = File.Exists(_cfg) ? File.ReadAllText(_cfg) : null;
            // Binding port 0 reveals a free port. The listener is stopped so the server can bind
            // that port itself.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            _port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
        }

        public void Dispose()
        {
            Invoke("OnStop");
            if (_saved == null) File.Delete(_cfg); else File.WriteAllText(_cfg, _saved);
        }

        private void Invoke(string name, params object[] args)
        {
            // OnStart and OnStop are protected on ServiceBase, hence NonPublic. Invoking the base
            // method on _server runs WebServer's override.
            typeof(ServiceBase).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_server, args);
        }

        private void Start(string limitIP)
        {
            // Three key=value lines. RootPath points at the inner service folder under
            // TestEnv.Root, which serves ResourcesCenter.asmx.
            File.WriteAllText(_cfg, "PortNumber=" + _port + "\nLimitIP=" + limitIP + "\nRootPath=" + Path.Combine(TestEnv.Root, "Cysafen.Knight.InnerService") + "\n");
            // The empty string[] is wrapped so it arrives as OnStart's single argument. Passed
            // bare, it would be taken as the params array itself.
            Invoke("OnStart", new object[] { new string[0] });
        }

        private string Soap(string header, string method = "GetResourceCenter", string args = "")
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + _port + "/ResourcesCenter.asmx");
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            // The SOAPAction header names the method in the tempuri.org namespace.
            request.Headers.Add("SOAPAction", "\"http://tempuri.org/" + method + "\"");
            byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Header>"
                + header + "</soap:Header><soap:Body><" + method + " xmlns=\"http://tempuri.org/\">" + args + "</" + method + "></soap:Body></soap:Envelope>");
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            WebResponse response;
            try
            {
                response = request.GetResponse();
            }
            catch (WebException ex)
            {
                // A SOAP fault comes back with an error status, so GetResponse throws. The fault
                // body is read from the exception's Response.
                response = ex.Response;
            }
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        [Fact]
        public void SoapCallsAnsweredOnlyWithTheServiceUser()
        {
            // An empty LimitIP lets the loopback client through.
            Start("");
            Assert.Contains("<GetResourceCenterResult>http://download.example/SoftList.aspx</GetResourceCenterResult>",
                Soap("<UserHeader xmlns=\"http://tempuri.org/\"><UserName>KnightWebServiceUserName</UserName><Password>YOUR_SERVICE_PASSWORD</Password></UserHeader>"));
            // The right user name with a wrong password must give a fault carrying the error text.
            string fault = Soap("<UserHeader xmlns=\"http://tempuri.org/\"><UserName>KnightWebServiceUserName</UserName><Password>wrong</Password></UserHeader>");
            Assert.Contains("soap:Fault", fault);
            Assert.Contains("用户名、密码错误", fault);
            // The download settings are refused without the header too.
            Assert.Contains("soap:Fault", Soap("", "SetDownloadSettings", "<defaultPath>/tmp</defaultPath><isInstall>true</isInstall><isDelete>true</isDelete>"));
        }

        [Fact]
        public void OtherAddressThanLimitIPIsClosedUnanswered()
        {
            // LimitIP names a different address, so the loopback client below is not allowed.
            Start("10.1.2.3");
            using (TcpClient client = new TcpClient("127.0.0.1", _port))
            {
                NetworkStream stream = client.GetStream();
                byte[] request = Encoding.ASCII.GetBytes("GET /ResourcesCenter.asmx?WSDL HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                int read;
                try
                {
                    stream.Write(request, 0, request.Length);
                    // A closed connection reads 0 bytes. If the server resets it instead, the
                    // IOException is counted as 0 too.
                    read = stream.Read(new byte[100], 0, 100);
                }
                catch (IOException)
                {
                    read = 0;
                }
                Assert.Equal(0, read);
            }
        }
    }
}
