namespace Cysafen.Knight.Core.Common.Utility
{
    /// <summary>
    /// 安全设置用到的命令工具
    /// </summary>
    public class Security
    {
        /// <summary>
        /// 执行 DOS 命令，返回它的输出（交给 Command.RunCommand）
        /// </summary>
        public static string RunDosCmd(string command)
        {
            return Command.RunCommand(command);
        }
    }
}
