namespace Cysafen.Knight.Core.Security
{
    /// <summary>
    /// 文件夹权限（cacls）
    /// </summary>
    public class FileSecurityOper
    {
        /// <summary>
        /// 目录（含子目录、文件）只给 Administrators 和 SYSTEM 完全控制：授予它们 F，去掉 Users 和 Everyone
        /// </summary>
        /// <returns>cacls 处理成功时为 true</returns>
        public static bool setAdminACLByPath(string dirPath)
        {
            string output = Command.RunCommand(string.Format("cacls \"{0}\" /T /E /C /G Administrators:F SYSTEM:F", dirPath));
            if (!output.Contains("processed") && !output.Contains("处理的"))
            {
                Entity.Logs logs = new Entity.Logs();
                logs.WriteLog(Entity.LogFile.Error, "cacls " + dirPath + ": " + output.Trim());
                return false;
            }
            Command.RunCommand(string.Format("cacls \"{0}\" /T /E /C /R Users Everyone", dirPath));
            return true;
        }
    }
}
