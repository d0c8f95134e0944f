/*
 * Reads and changes IIS settings on the W3SVC root node of the metabase, through the entry bound
 * by DirectoryBase. The settings are the access flags (read, write, script, execute, directory
 * browsing), the connection timeout and keep-alive. Errors are logged and turned into null, -1,
 * false or an error message rather than thrown.
 */
using System;
using Cysafen.Knight.Entity;
using Cysafen.Knight.Entity.IISWebsite;

namespace Cysafen.Knight.Core.WebComponent
{
    /// <summary>
    /// IIS 全局（W3SVC 根节点）设置：访问权限、连接超时、保持连接
    /// </summary>
    public class IISWebSiteManagement : DirectoryBase
    {
        #region 构造
        /// <summary>
        /// Binds to the W3SVC root, so the settings here apply to the root node, not to one site.
        /// </summary>
        public IISWebSiteManagement() : base("IIS://LOCALHOST/W3SVC") { }
        #endregion

        /// <summary>
        /// 是否装有 IIS（注册表 InetStp 有版本号）
        /// </summary>
        public bool ExistIIS()
        {
            // Checks the registry through IISController rather than the metabase, so the result
            // does not depend on the bound entry.
            return IISController.MajorVersion() > 0;
        }

        #region 访问权限
        /// <summary>
        /// 根节点恢复默认访问权限：读取、脚本，不可写入、执行、目录浏览
        /// </summary>
        /// <returns>结果说明</returns>
        public string SetIISWebsiteRightsToDefault()
        {
            // SetRights returns null on success, so ?? swaps in the success text. On failure the
            // caller gets the exception message instead.
            return SetRights(new IIISAccessRightcs() { AccessRead = true, AccessScript = true }) ?? "IIS根节点访问权限已恢复默认";
        }

        /// <summary>
        /// 按指定权限设置根节点
        /// </summary>
        public bool SetIISWebsiteToSpecified(IIISAccessRightcs rights)
        {
            // True only when SetRights returned no error message.
            return SetRights(rights) == null;
        }

        /// <summary>
        /// 根节点的访问权限，读不到时为 null
        /// </summary>
        public IIISAccessRightcs GetRootAccessRights()
        {
            try
            {
                // Convert.ToBoolean turns a missing (null) value into false, so an unset flag
                // reads as off.
                return new IIISAccessRightcs()
                {
                    AccessRead = Convert.ToBoolean(entry.Properties["AccessRead"].Value),
                    AccessWrite = Convert.ToBoolean(entry.Properties["AccessWrite"].Value),
                    AccessScript = Convert.ToBoolean(entry.Properties["AccessScript"].Value),
                    AccessExecute = Convert.ToBoolean(entry.Properties["AccessExecute"].Value),
                    EnableDirBrowsing = Convert.ToBoolean(entry.Properties["EnableDirBrowsing"].Value)
                };
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 写入根节点的访问权限，成功时为 null，否则为错误信息
        /// </summary>
        private string SetRights(IIISAccessRightcs rights)
        {
            try
            {
                // All five flags are set on the entry first and then written by a single
                // CommitChanges below.
                entry.Properties["AccessRead"].Value = rights.AccessRead;
                entry.Properties["AccessWrite"].Value = rights.AccessWrite;
                entry.Properties["AccessScript"].Value = rights.AccessScript;
                entry.Properties["AccessExecute"].Value = rights.AccessExecute;
                entry.Properties["EnableDirBrowsing"].Value = rights.EnableDirBrowsing;
                entry.CommitChanges();
                return null;
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                // The message is both logged and returned so the caller can show it.
                return ex.Message;
            }
        }
        #endregion

        #region 连接
        /// <summary>
        /// 设置根节点的连接超时（秒）
        /// </summary>
        public bool SetRootConnectionTimeOut(int timeout)
        {
            // The timeout is written as given; the value is not checked here.
            return SetRoot("ConnectionTimeout", timeout);
        }

        /// <summary>
        /// 设置根节点是否保持 HTTP 连接
        /// </summary>
        public bool SetRootAllowKeepAlive(bool isalive)
        {
            return SetRoot("AllowKeepAlive", isalive);
        }

        /// <summary>
        /// 根节点的连接超时（秒），读不到时为 -1
        /// </summary>
        public int GetConnectionTimeout()
        {
            try
            {
                // A missing value becomes 0 through Convert.ToInt32; only an exception gives -1.
                return Convert.ToInt32(entry.Properties["ConnectionTimeout"].Value);
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return -1;
            }
        }

        private bool SetRoot(string name, object value)
        {
            try
            {
                // The base setter commits at once and does not catch, so failures are logged here
                // instead.
                PropertyValue(name, value);
                return true;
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
