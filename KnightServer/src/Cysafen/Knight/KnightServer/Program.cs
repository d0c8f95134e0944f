/*
 * Either changes or shows settings from command-line switches or, with no arguments, runs
 * WebServer as a Windows service. Switches are handled left to right. -h/-? and -s print and
 * return at once, so any switches after them are skipped. -p and -l pass their values to Config
 * and let the loop continue. Any argument at all means the service is not started on this run.
 */
using System.ServiceProcess;
using System.Configuration.Install;
using System.Security.Permissions;
using System;
namespace Cysafen.Knight.KnightServer
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                foreach (string sp in args)
                {
                    // Unlike the other switches, this check is case-sensitive, so "-H" is not
                    // taken as a help request.
                    if (sp.StartsWith("-h") || sp.StartsWith("-?"))
                    {
                        Console.WriteLine("-h或者-? 查看帮助");
                        Console.WriteLine("-p[portNum] 设置端口,需要重启服务.");
                        Console.WriteLine("-l[IP] 设置IP限制,需要重启服务.");
                        Console.WriteLine("-s 显示端口、限制IP");
                        Console.WriteLine("Example: 设置端口和限制IP，KnightServer.exe -p52188 -l192.168.2.141 注意-p/-l后面不要加空格。");
                        Console.WriteLine("         查看端口和限制IP，KnightServer.exe -s");
                        return;
                    }
                    else if (sp.StartsWith("-s", StringComparison.CurrentCultureIgnoreCase))
                    {
                        Console.WriteLine("LimitIP:{0}", Config.GetLimitIP());
                        Console.WriteLine("PortNum:{0}", Config.GetPortNumber());
                        return;
                    }
                    else if (sp.StartsWith("-p", StringComparison.CurrentCultureIgnoreCase))
                    {
                        int PortNumber = 0;
                        // A failed parse leaves 0, so "-pabc", a bare "-p", and a zero or negative
                        // number all report failure.
                        int.TryParse(sp.Substring(2).Trim(), out PortNumber);
                        if (PortNumber > 0)
                        {
                            Config.SetPortNumber(PortNumber);
                            Console.WriteLine("Set PortNumber Success!");
                        }
                        else
                        {
                            Console.WriteLine("Set PortNumber Failure!");
                        }
                    }
                    if (sp.StartsWith("-l", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Only emptiness is checked, so any nonempty text, such as "-lfoo", is
                        // passed on as the limit IP.
                        string LIP = sp.Substring(2).Trim();
                        if (string.IsNullOrEmpty(LIP))
                        {
                            Console.WriteLine("Set LimitIP Failure!");
                        }
                        else
                        {
                            Config.SetLimitIP(LIP);
                            Console.WriteLine("Set LimitIP Success!");
                        }
                    }

                }
                return;
            }
            else
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] 
			    { 
				    new WebServer() 
			    };
                // ServiceBase.Run hands WebServer to the Windows service control manager and
                // blocks until it stops.
                ServiceBase.Run(ServicesToRun);
            }
        }
    }
}
