/*
 * Manages Windows services by name through ServiceController, sc.exe command lines and the
 * services registry key. Creation and deletion run sc.exe via Command.RunCommand and judge success
 * by a localized word in its output; creation then starts the service, and deletion stops it
 * first. Existence, start, stop, restart and state checks each open a ServiceController that a
 * finally block closes, and the start and stop paths wait up to 30 seconds for the target status.
 * Start mode is the Start value under HKLM\SYSTEM\CurrentControlSet\Services, handled as the
 * strings "自动", "手动" and "禁用" for values 2, 3 and 4.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Collections;

using Cysafen.Knight.Entity;


namespace Cysafen.Knight.Core.System
{
    /// <summary>
    /// 系统服务类[封装了系统服务]
    /// </summary>
    public static class SystemService
    {
        /// <summary>
        /// 判断是否存在该服务
        /// </summary>
        /// <param name="serviceName">服务名</param>
        /// <returns></returns>
        public static bool ExistService(string serviceName)
        {
            // The constructor doesn't contact the service manager. Reading ServiceName does, and
            // it throws for an unknown name, which the catch turns into false.
            ServiceController sc = new ServiceController(serviceName);
            try
            {
                return  (!string.IsNullOrEmpty(sc.ServiceName));
            }
            catch
            {
                return false;
            }
            finally
            {
                sc.Close();
            }
        }

        /// <summary>
        /// 添加一个Windows任务程序(服务)
        /// </summary>
        /// <param name="serviceName">服务名称</param>
        /// <param name="exePath">任务exe路径</param>
        /// <param name="displayName">任务显示名称</param>
        /// <returns></returns>
        public static bool CreateService(string serviceName, string exePath, string displayName)
        {

            // sc.exe needs the space after each "=" exactly as written. Each value is wrapped by
            // QuoteArg, so a path containing spaces stays one argument.
            string cmd = string.Format("sc create {0} binpath= {1} displayname= {2} start= auto",
                                         QuoteArg(serviceName), QuoteArg(exePath), QuoteArg(displayName));
            string message = Command.RunCommand(cmd);
            // Success is found by searching sc.exe output for a localized word, in any case (sc
            // prints "SUCCESS"). Only zh-CN and the English text are handled, so any other UI
            // language always reports failure.
            string Tip = global::System.Globalization.CultureInfo.CurrentCulture.Name.Equals("zh-CN") ? "成功" : "Success";
            if (message.IndexOf(Tip, StringComparison.OrdinalIgnoreCase) > 0)
            {
                //20091215 新增启动服务
                StartService(serviceName);
                // The service is started after creation, but that result is ignored: true means
                // only that sc create reported success.
                return true;

            }
            else
            {
                return false;
            }
        }

        /// <summary>
        ///删除服务
        /// </summary>
        /// <param name="serviceName">服务名</param>
        /// <returns></returns>
        public static bool DeleteService(string serviceName)
        {
            // The stop result is ignored, so deletion is attempted even when the service couldn't
            // be stopped. The same output-word check as in CreateService then decides the result.
            StopService(serviceName);
            string Tip = global::System.Globalization.CultureInfo.CurrentCulture.Name.Equals("zh-CN") ? "成功" : "Success";
            string message = Command.RunCommand("sc delete " + QuoteArg(serviceName));
            if (message.IndexOf(Tip, StringComparison.OrdinalIgnoreCase) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 将命令参数加上引号并移除其中的引号
        /// </summary>
        /// <param name="value">参数值</param>
        /// <returns></returns>
        private static string QuoteArg(string value)
        {
            // Embedded quotes are dropped rather than escaped, and null becomes an empty quoted
            // string. For example, My "Svc" gives "My Svc", and null gives "".
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        /// <param name="serviceName">服务名</param>
        /// <returns></returns>
        public static bool StartService(string serviceName)
        {
            bool blnResult = false;
            ServiceController sc = new ServiceController(serviceName);
            try
            {
                // A running service counts as started without any call. A paused one is resumed
                // with Continue, and any other state gets Start.
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    blnResult = true;
                }
                else
                {
                    if (sc.Status == ServiceControllerStatus.Paused)
                    {
                        sc.Continue();
                    }
                    else
                    {
                        sc.Start();
                    }
                    // WaitForStatus throws a timeout exception after 30 seconds, which the catch
                    // logs and turns into false.
                    sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        blnResult = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                blnResult =  false;
            }
            finally
            {
                sc.Close();
            }
            return blnResult;
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        /// <param name="serviceName">服务名</param>
        /// <returns></returns>
        public static bool StopService(string serviceName)
        {
            bool blnResult = false;
            ServiceController sc = new ServiceController(serviceName);
            try
            {
                // The return inside try still runs the finally block, so the controller is closed
                // on this path too.
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    return true;
                }
                else
                {
                    // A service that reports it can't stop leaves the result false, and no call is
                    // made to it.
                    if (sc.CanStop)
                    {
                        sc.Stop();
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 30));
                        if (sc.Status == ServiceControllerStatus.Stopped)
                        {
                            blnResult = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                blnResult =  false;
            }
            finally
            {
                sc.Close();
            }
            return blnResult;
        }

        /// <summary>
        /// 重新启动服务
        /// </summary>
        /// <param name="serviceName">服务名</param>
        /// <returns></returns>
         public static bool RestartService(string serviceName)
        {
            bool blnResult = false;
            ServiceController sc = new ServiceController(serviceName);
            try
            {
                // From Stopped the service is only started. true is set after the wait without
                // checking the status again; it relies on WaitForStatus throwing on timeout.
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
                    blnResult = true;
                }
                else
                {
                    // Any other state, paused or pending included, needs CanStop. Otherwise the
                    // method returns false without touching the service.
                    if (sc.CanStop)
                    {
                        sc.Stop();
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 30));
                        sc.Start();
                        sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
                        if (sc.Status == ServiceControllerStatus.Running)
                        {
                            blnResult = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                blnResult =  false;
            }
            finally
            {
                sc.Close();
            }
            return blnResult;
        }
         /// <summary>
         /// 获取服务的当前状态 停止|运行
         /// </summary>
         /// <param name="serviceName">服务名</param>
         /// <returns></returns>
         public static int GetServiceState(string serviceName)
         {

             int  state = -1;
             ServiceController sc = new ServiceController(serviceName);
             try
             {
                 // Only Stopped, Running and Paused are mapped, to 0, 1 and 2. Pending states keep
                 // -1, the same value as an error, so callers can't tell the two apart.
                 switch (sc.Status)
                 {
                     case ServiceControllerStatus.Stopped:
                         state = 0;
                         break;
                     case ServiceControllerStatus.Running:
                         state = 1;
                         break;
                     case ServiceControllerStatus.Paused:
                         state = 2;
                         break;
                 }

             }
             catch (Exception ex)
             {
                 Logs logs = new Logs();
                 logs.WriteLog(LogFile.Error, ex.Message);
                 state =  -1;
             }
             finally
             {
                 sc.Close();
             }
            return state;
         }
         /// <summary>
         /// 设置服务的启动模式
         /// </summary>
         /// <param name="serviceName">服务名</param>
         /// <param name="mode">0自动 1手动 2禁用</param>
         public static void SetStartMode(string serviceName, int mode)
         {
             // Mode 0 maps to "自动", 1 to "手动", and anything above 1 to "禁用". A negative mode isn't
             // 0, so -1 becomes "手动". The bool returned by SetServiceStartMode is discarded.
             if (mode > 1)
             {
                 SetServiceStartMode(serviceName, "禁用");
             }
             else
             {
                 SetServiceStartMode(serviceName, mode == 0 ? "自动" : "手动");
             }

         }

         /// <summary>
         /// 获取服务列表
         /// </summary>
         /// <returns>服务名</returns>
         public static string[] GetServices()
         {
             List<string> services = new List<string>();
             // ServiceController.GetServices returns only services that aren't device drivers.
             ServiceController[] controllers = ServiceController.GetServices();
             foreach (ServiceController controller in controllers)
             {
                   services.Add(controller.ServiceName);
             }
             return services.ToArray();
         }
         /// <summary>
         /// 获取服务详细列表
         /// </summary>
         /// <returns></returns>
         public static ArrayList GetServiceList()
         {
             ArrayList result = new ArrayList();
             ServiceController[] controllers = ServiceController.GetServices();
             foreach (ServiceController item in controllers)
             {
                 ServiceInfo info = new ServiceInfo();
                 info.ServiceName = item.ServiceName;
                 info.DisplayName = item.DisplayName;
                 // Each service costs one registry read through GetServiceStartMode. State is true
                 // only for Running, so paused or pending services show as not running.
                 info.StartType = GetServiceStartMode(item.ServiceName);
                 info.State = (item.Status == ServiceControllerStatus.Running);
                 result.Add(info);
             }
             return result;
         }
        /// <summary>
        /// 获取服务的启动模式
        /// </summary>
        /// <param name="serviceName">服务名</param>
        /// <returns></returns>
         public static string GetServiceStartMode(string serviceName)
         {

             string result = "未知";
             try
             {
                 // A missing service key makes OpenSubKey return null, and the next line then
                 // throws. That exception, like a missing or non-integer Start value, is caught
                 // and yields "未知".
                 Microsoft.Win32.RegistryKey root = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(string.Format(@"SYSTEM\CurrentControlSet\Services\{0}", serviceName));
                 int start = (int)root.GetValue("Start");
                 root.Close();
                 // Only 2, 3 and 4 are named. Other Start values, such as 0 or 1 for boot and
                 // system drivers, stay "未知".
                 switch (start)
                 {
                     case 2: result = "自动"; break;
                     case 3: result = "手动"; break;
                     case 4: result = "禁用"; break;
                 }
             }
             catch (Exception ex)
             {
                 Logs logs = new Logs();
                 logs.WriteLog(LogFile.Error, ex.Message);
                 result = "未知";
             }

             return result;
         }
         /// <summary>
         /// 设置服务的启动模式
         /// </summary>
         /// <param name="serviceName">服务名</param>
         /// <param name="mode">自动 手动 禁用</param>
        /// <returns></returns>
        public static bool SetServiceStartMode(string serviceName, string mode)
        {
            bool result = false;
            try
            {
                // The key is opened writable, which needs the right to change HKLM. A denied open,
                // or a missing service key that leaves root null, throws before or at first use,
                // and the result is false.
                Microsoft.Win32.RegistryKey root = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(string.Format(@"SYSTEM\CurrentControlSet\Services\{0}", serviceName), true);
                int  model = 0;
                // Any mode string other than the three listed leaves model at 0: nothing is
                // written and the result is false.
                if (mode.Equals("自动")) { model = 2; }
                if (mode.Equals("手动")) { model = 3; }
                if (mode.Equals("禁用")) { model = 4; }
                if (model != 0)
                {
                    // Passing an int writes a DWORD value; for example, "禁用" stores 4.
                    root.SetValue("Start",model);
                    result = true;
                }
                 
                root.Close();
                }
             catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                result = false;
            }
             return result;
        }
        /// <summary>
        /// 开启服务是否可行
        /// </summary>
        /// <param name="serviceName">服务名</param>
        /// <returns></returns>
         public static bool CanStartService(string serviceName)
         {
              // This probe changes state: a stopped service is started and then stopped again. A
              // running or paused service (1 or 2) can be started as it is.
              bool flag = GetServiceState(serviceName) >= 1;
             bool result = false;
             if (flag)
             {
                 result = true;
             }
             else
             {
               // The result is StartService's. StopService runs afterwards in every case, and its
               // result is ignored.
               result =  StartService(serviceName); 
               StopService(serviceName);
             }
             return result;
         }
    }
}
