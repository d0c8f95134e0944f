/*
 * Background work of the inner service. Init loads the download settings XML into HashCache and
 * makes sure a default download path is set. ThreadTimer, called repeatedly, refreshes the
 * application pool CPU list, sends the local log at most once a day and posts a report on every
 * call. Both senders build a form-encoded POST that carries the first physical MAC address and the
 * OS name from getOSVersion. They swallow every error and return false. isSendLog carries state
 * between calls: hour 1 arms it and hour 0 fires it once.
 */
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
    /// <summary>
    /// isSendLog lives on the instance, so ThreadTimer must keep being called on the same object
    /// for the daily send to happen.
    /// </summary>
    public class Common
    {

        /// <summary>
        /// Shared by all instances. Init adds a trailing backslash when it is missing, and the
        /// paths built from it depend on that.
        /// </summary>
        private static string _Path = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Starts false, so no log is sent until a call has fallen in hour 1 at least once.
        /// </summary>
        private bool isSendLog;

        public void Init()
        {
            if (!_Path.EndsWith("\\"))
            {
                _Path += "\\";
            }
            string downSet = _Path +"Config\\DownloadSettings.xml";
            // When the settings file is absent, nothing is cached and the default path is not
            // checked.
            if (File.Exists(downSet))
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.Load(downSet);
                }
                catch (Exception)
                {
                    // A file that fails to parse is replaced in memory by one empty setting with
                    // blank attributes; the file on disk is untouched.
                    doc.InnerXml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Setting><set savepath=\"\" installmode=\"\" delsoftwaremode=\"\"/></Setting>";
                }
                HashCache.Add("xmlDoc", doc);

                if (string.IsNullOrEmpty(DownloadConfigSet.GetDefaultPath()))
                {
                    // Falls back to SoftDownloads under the application folder when no default
                    // path is set.
                    DownloadConfigSet.SetDefaultPath(AppDomain.CurrentDomain.BaseDirectory + "SoftDownloads");
                }
            }            
        }

        public void ThreadTimer()
        {
            //监控进程CPU使用率
            try
            {
                // Each step has its own catch, so a failure in one does not stop the others.
                HashCache.Add("AppPoolList", CPUUsage.RefreshApppool());
            }
            catch { }

            try
            {
                DateTime dt = DateTime.Now;
                // Example: a call at 01:xx sets the flag, then the first call at 00:xx sends and
                // clears it. So the log goes out at most once a day, and calls in other hours
                // change nothing.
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
                // Runs on every call, so reports go out as often as ThreadTimer is called.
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
                    // Read in the system default code page; line breaks become <br /> in the
                    // posted text.
                    FileStream fs = new FileStream(_Path + "log-file.txt", FileMode.Open, FileAccess.Read);
                    StreamReader sr = new StreamReader(fs, Encoding.Default);
                    text = sr.ReadToEnd();
                    sr.Close();
                    fs.Close();


                    text = text.Replace("\r\n", "<br />");
                }

                // The OS line is added even without a log file, so a send always carries at least
                // that.
                text += "<br />操作系统:" + getOSVersion();

                // Only text is URL-encoded; the MAC is a run of hex digits.
                string post_data = string.Format("act=LogStatistics&mac={0}&text={1}", getMacAddr(), System.Web.HttpUtility.UrlEncode(text));
                byte[] bys = Encoding.UTF8.GetBytes(post_data);
                //设置内容长度
                request.ContentLength = bys.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                //提交
                using (Stream writer = request.GetRequestStream())
                {
                writer.Write(bys, 0, bys.Length);
                }
                //返回响应
                using (WebResponse response = request.GetResponse())
                //获取终于返回的结果
                using (StreamReader srd = new StreamReader(response.GetResponseStream(), Encoding.Default))
                {
                // The reply is read and thrown away. An error status makes GetResponse throw,
                // which lands in the catch and leaves the log in place.
                srd.ReadToEnd();
                }
                //发送成功后才清空日志
                if (File.Exists(_Path + "log-file.txt"))
                {
                    File.WriteAllText(_Path + "log-file.txt", "", Encoding.Default);
                }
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
                // DateTime.Now.ToString() formats the time in the current culture.
                string post_data = string.Format("act=Report&MAC={0}&User={1}&ClientHost={2}&OS={3}&LogTime={4}", getMacAddr(), System.Environment.UserName, Dns.GetHostName(), getOSVersion(), DateTime.Now.ToString());
                byte[] bys = Encoding.UTF8.GetBytes(post_data);
                //设置内容长度
                request.ContentLength = bys.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                //提交
                using (Stream writer = request.GetRequestStream())
                {
                writer.Write(bys, 0, bys.Length);
                }
                //返回响应
                using (WebResponse response = request.GetResponse())
                //获取终于返回的结果
                using (StreamReader srd = new StreamReader(response.GetResponseStream(), System.Text.Encoding.Default))
                {
                srd.ReadToEnd();
                }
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
            // Kept as the result for Major 5 or 6 with a Minor not listed below.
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
                if (osVersion.Minor == 2)
                {
                    str = "Windows 8 or Windows Server 2012";
                }
                if (osVersion.Minor == 3)
                {
                    str = "Windows 8.1 or Windows Server 2012 R2";
                }
            }
            else
            {
                // Example: Major 10, Minor 0 gives "Windows 10.0".
                str = "Windows " + osVersion.Major + "." + osVersion.Minor;
            }

            return str;
        }

        private string getMacAddr()
        {
            string str = string.Empty;
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface ni in interfaces)
            {
                // Skips loopback, tunnel and adapters with no hardware address. The first
                // remaining adapter in enumeration order wins, and with none the result is empty.
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback || ni.NetworkInterfaceType == NetworkInterfaceType.Tunnel || ni.GetPhysicalAddress().GetAddressBytes().Length == 0)
                {
                    continue;
                }
                str = ni.GetPhysicalAddress().ToString();
                break;
            }
            return str;
        }
    }
}
