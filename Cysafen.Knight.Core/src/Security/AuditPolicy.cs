/*
 * Applies a fixed set of audit settings to the local security policy by writing a security
 * template to the temp folder and running secedit with it. Success is judged from secedit's text
 * output, and both temp files are removed afterwards.
 */
using System;
using System.IO;
using System.Text;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.Security
{
    /// <summary>
    /// 本地审核策略
    /// </summary>
    public class AuditPolicy
    {
        /// <summary>
        /// 常用审核选项（0 不审核，1 成功，2 失败，3 成功和失败），secedit 模板的 [Event Audit] 节
        /// </summary>
        private const string Template = "[Unicode]\r\nUnicode=yes\r\n[Version]\r\nsignature=\"$CHICAGO$\"\r\nRevision=1\r\n[Event Audit]\r\n"
            + "AuditSystemEvents = 3\r\nAuditLogonEvents = 3\r\nAuditObjectAccess = 2\r\nAuditPrivilegeUse = 2\r\nAuditPolicyChange = 3\r\n"
            + "AuditAccountManage = 3\r\nAuditProcessTracking = 0\r\nAuditDSAccess = 0\r\nAuditAccountLogon = 3\r\n";

        /// <summary>
        /// 用 secedit 把常用审核选项写入本地安全策略
        /// </summary>
        public bool SetAuditPolicy()
        {
            string inf = Path.Combine(Path.GetTempPath(), "knight-audit.inf");
            string db = Path.Combine(Path.GetTempPath(), "knight-audit.sdb");
            try
            {
                // Encoding.Unicode writes UTF-16, which matches the Unicode=yes header of the
                // template.
                File.WriteAllText(inf, Template, Encoding.Unicode);
                string output = Command.RunCommand(string.Format("secedit /configure /db \"{0}\" /cfg \"{1}\" /areas SECURITYPOLICY /quiet", db, inf));
                // Checks both the English and the Chinese success wording, so output in any other
                // system language counts as failure.
                if (output.Contains("successfully") || output.Contains("成功"))
                {
                    return true;
                }
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, "secedit: " + output.Trim());
                return false;
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return false;
            }
            finally
            {
                // Runs even after an error; File.Delete does nothing when a file was never
                // created.
                File.Delete(inf);
                File.Delete(db);
            }
        }
    }
}
