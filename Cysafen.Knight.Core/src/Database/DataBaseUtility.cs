/*
 * Answers whether the MySQL and SQL Server services are installed or running, and starts or stops
 * a service. Installation is read from the service's ImagePath under the registry Services key.
 * SQL Server's running state comes from the service controller, while MySQL counts as running when
 * a TCP connection to the configured server and port succeeds. Failures are reported as false and
 * logged, except for the MySQL probe.
 */
using System;
using System.Net.Sockets;
using System.ServiceProcess;
using Cysafen.Knight.Entity;
using Microsoft.Win32;

namespace Cysafen.Knight.Core.Database
{
    /// <summary>
    /// 数据库服务是否安装、是否运行
    /// </summary>
    public static class DataBaseUtility
    {
        /// <summary>SQL Server 默认实例和 Express 实例的服务名</summary>
        internal const string MsSqlService = "MSSQLSERVER", MsSqlExpressService = "MSSQL$SQLEXPRESS";

        #region MySQL

        /// <summary>
        /// MySQL 服务是否安装
        /// </summary>
        public static bool ChkMYSQLSvrExists()
        {
            return !string.IsNullOrEmpty(ServiceImagePath(MySql.ServiceName));
        }

        /// <summary>
        /// MySQL 是否运行：连接配置中的端口有服务在监听
        /// </summary>
        public static bool ChkMYSvrIsRun()
        {
            MySqlDBInfo info = MysqlHelper.GetDBInfo;
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    // Wait returns false when three seconds pass without a connection; a refused
                    // connection throws from Wait and ends in the catch as false.
                    return client.ConnectAsync(info.Server, info.Port).Wait(3000) && client.Connected;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        #endregion

        #region SQL Server

        /// <summary>
        /// SQL Server（默认实例或 Express）是否安装
        /// </summary>
        public static bool ChkMSSvrExists()
        {
            // Either the default instance or the Express instance counts.
            return !string.IsNullOrEmpty(ServiceImagePath(MsSqlService)) || !string.IsNullOrEmpty(ServiceImagePath(MsSqlExpressService));
        }

        /// <summary>
        /// SQL Server Express 是否运行
        /// </summary>
        public static bool ChkMSSQLREXPIsRun()
        {
            return ServiceIsRun(MsSqlExpressService);
        }

        /// <summary>
        /// SQL Server 默认实例是否运行
        /// </summary>
        public static bool ChkMSSvrIsRun()
        {
            return ServiceIsRun(MsSqlService);
        }

        #endregion

        #region 服务

        /// <summary>
        /// 服务的程序路径（注册表 Services 下的 ImagePath），未安装时为空
        /// </summary>
        internal static string ServiceImagePath(string service)
        {
            using (RegistryKey key = global::Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + service))
            {
                // A missing key and a missing ImagePath value both give an empty string.
                return key == null ? string.Empty : Convert.ToString(key.GetValue("ImagePath"));
            }
        }

        private static bool ServiceIsRun(string service)
        {
            try
            {
                using (ServiceController sc = new ServiceController(service))
                {
                    // Only Running counts, so a starting or paused service gives false; a service
                    // that doesn't exist throws and is logged.
                    return sc.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 启动或停止服务，等待其到达目标状态
        /// </summary>
        internal static bool SetServiceStatus(string service, bool isRun)
        {
            try
            {
                using (ServiceController sc = new ServiceController(service))
                {
                    // Start or Stop is only called when the service isn't already in the wanted
                    // state, and the method then waits up to 30 seconds for that state. A timeout
                    // throws and gives false.
                    if (isRun && sc.Status != ServiceControllerStatus.Running)
                    {
                        sc.Start();
                    }
                    else if (!isRun && sc.Status != ServiceControllerStatus.Stopped)
                    {
                        sc.Stop();
                    }
                    sc.WaitForStatus(isRun ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return false;
            }
        }

        #endregion
    }
}
