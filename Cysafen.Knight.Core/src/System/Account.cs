/*
 * Manages local accounts and folder permissions. Creating and deleting accounts runs the net user
 * command through Command.RunCommand and judges success by scanning its text output. SetFolderACL
 * edits a directory's access list directly through the .NET access-control API and logs any
 * failure instead of throwing.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.System
{
    /// <summary>
    /// 本地账户和目录权限
    /// </summary>
    public class Account
    {
        /// <summary>
        /// 创建本地账户（net user /add）
        /// </summary>
        public static bool CreateAccount(string name, string pwd, string description)
        {
            // Each argument is wrapped in double quotes so that names, passwords and comments
            // containing spaces each stay one argument.
            return Net(string.Format("net user \"{0}\" \"{1}\" /add /comment:\"{2}\"", name, pwd, description));
        }

        /// <summary>
        /// 删除本地账户（net user /delete）
        /// </summary>
        public static bool DeleteAccount(string name)
        {
            return Net(string.Format("net user \"{0}\" /delete", name));
        }

        /// <summary>
        /// 给账户加上目录的权限，子目录和文件继承
        /// </summary>
        public static bool SetFolderACL(string path, string account, FileSystemRights rights, AccessControlType type)
        {
            try
            {
                DirectorySecurity security = Directory.GetAccessControl(path);
                // ContainerInherit plus ObjectInherit with no propagation flags makes the rule
                // apply to the folder, its subfolders and its files. AddAccessRule adds to the
                // existing rules rather than replacing them.
                security.AddAccessRule(new FileSystemAccessRule(account, rights,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, type));
                Directory.SetAccessControl(path, security);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure in reading, changing or writing the ACL ends up here, so callers get
                // false instead of an exception.
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// net 成功时输出 "The command completed successfully."（中文系统为“命令成功完成。”）
        /// </summary>
        private static bool Net(string cmd)
        {
            string output = Command.RunCommand(cmd);
            // Either marker anywhere in the output counts as success; any other text, including
            // empty output, gives false.
            return output.Contains("successfully") || output.Contains("成功");
        }
    }
}
