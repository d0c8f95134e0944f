using System;
using System.Text;
using Cysafen.Knight.Core.Common;
using System.Xml;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using Cysafen.Knight.Core.ResourcesCenter.ExtendMethod;
using Cysafen.Knight.Core.ResourcesCenter;
using Cysafen.Knight.Core.System;


namespace Cysafen.Knight.InnerService
{
    public class Common
    {

        private static string _Path = AppDomain.CurrentDomain.BaseDirectory;

        private bool isSendLog;

        public void Init()
        {
            if (!_Path.EndsWith("\\"))
            {
                _Path += "\\";
            }
            string downSet = _Path +"Config\\DownloadSettings.xml";
            if (File.Exists(downSet))
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.Load(downSet);
                }
                catch (Exception)
                {
                    doc.InnerXml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Setting><set savepath=\"\" installmode=\"\" delsoftwaremode=\"\"/></Setting>";
                }
                HashCache.Add("xmlDoc", doc);

                if (string.IsNullOrEmpty(DownloadConfigSet.GetDefaultPath()))
                {
                    DownloadConfigSet.SetDefaultPath(AppDomain.CurrentDomain.BaseDirectory + "SoftDownloads");
                }
            }            
        }

        public void ThreadTimer()
        {
            //监控进程CPU使用率
            try
            {
                HashCache.Add("AppPoolList", CPUUsage.RefreshApppool());
            }
            catch { }

            try
            {
                DateTime dt = DateTime.Now;
                if (dt.Hour == 0)
                {
                    if (isSendLog)
                    {
                        SendLog();
                        isSendLog = false;
                    }
                }else if (DateTime.Now.Hour == 1)
                {
                    isSendLog = true;
                }
            }
            catch
            {
            }
            try
            {
                Report();
            }
            catch{}
        }

        public bool SendLog()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://download.vendor.example/ComOper.ashx");
                //post方式
                request.Method = "POST";
                //不使用Keep-Alive
                request.KeepAlive = false;
                string text = string.Empty;
                if (File.Exists(_Path + "log-file.txt"))
                {
                    FileStream fs = new FileStream(_Path + "log-file.txt", FileMode.Open, FileAccess.Read);
                    StreamReader sr = new StreamReader(fs, Encoding.Default);
                    text = sr.ReadToEnd();
                    sr.Close();
                    fs.Close();

                    File.WriteAllText(_Path + "log-file.txt", "", Encoding.Default); ;


                    text = text.Replace("\r\n", "<br />");
                    File.WriteAllText("log-file.txt", "", Encoding.Default);
                }

                text += "<br />操作系统:" + getOSVersion();

                string post_data = string.Format("act=LogStatistics&mac={0}&text={1}", getMacAddr(), text);
                byte[] bys = Encoding.UTF8.GetBytes(post_data);
                //设置内容长度
                request.ContentLength = bys.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                //提交
                Stream writer = request.GetRequestStream();
                writer.Write(bys, 0, bys.Length);
                writer.Close();
                //返回响应
                WebResponse response = request.GetResponse();
                //获取终于返回的结果
                Stream stream = response.GetResponseStream();
                StreamReader srd = new StreamReader(stream, Encoding.Default);
                srd.ReadToEnd();
                srd.Close();
                stream.Close();
                response.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Report()
        {
            bool ret;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://download.vendor.example/ComOper.ashx");
                //post方式
                request.Method = "POST";
                //不使用Keep-Alive
                request.KeepAlive = false;
                string post_data = string.Format("act=Report&MAC={0}&User={1}&ClientHost={2}&OS={3}&LogTime={4}", getMacAddr(), System.Environment.UserName, Dns.GetHostName(), getOSVersion(), DateTime.Now.ToString());
                byte[] bys = Encoding.UTF8.GetBytes(post_data);
                //设置内容长度
                request.ContentLength = bys.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                //提交
                Stream writer = request.GetRequestStream();
                writer.Write(bys, 0, bys.Length);
                writer.Close();
                //返回响应
                WebResponse response = request.GetResponse();
                //获取终于返回的结果
                Stream stream = response.GetResponseStream();
                StreamReader srd = new StreamReader(stream, System.Text.Encoding.Default);
                srd.ReadToEnd();
                srd.Close();
                stream.Close();
                response.Close();
                ret = true;
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        private string getOSVersion()
        {
            string str = "Windows XP";
            Version osVersion = Environment.OSVersion.Version;

            if (osVersion.Major < 5)
            {
                str = "Windows 9X";
            }
            else if (osVersion.Major < 6)
            {
                if (osVersion.Minor == 0)
                {
                    str = "Windows 2000";
                }
                if (osVersion.Minor == 1)
                {
                    str = "Windows XP";
                }
                if (osVersion.Minor == 2)
                {
                    str = "Windows Server 2003";
                }
            }
            else if (osVersion.Major == 6)
            {
                if (osVersion.Minor == 0)
                {
                    str = "Windows Vista or Windows Server 2008";
                }
                if (osVersion.Minor == 1)
                {
                    str = "Windows Server 2008 R2 or Windows 7";
                }
            }
            else
            {
                str = "Windows " + osVersion.Major + osVersion.Minor;
            }

            return str;
        }

        private string getMacAddr()
        {
            string str = string.Empty;
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface ni in interfaces)
            {
                str = ni.GetPhysicalAddress().ToString();
                break;
            }
            return str;
        }
    }
}
