/*
 * Runs a command line through cmd.exe /c with no window and returns everything it printed,
 * standard output followed by standard error. When the process can't be started, the exception
 * message is logged and returned as the result instead.
 */
using System;
using System.Diagnostics;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core
{
    /// <summary>
    /// 通过 cmd.exe /c 执行命令行
    /// </summary>
    public class Command
    {
        /// <summary>
        /// 执行命令，返回它的输出（标准输出在前，错误输出在后）
        /// </summary>
        public static string RunCommand(string command)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo("cmd.exe", "/c " + command);
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                info.RedirectStandardError = true;
                info.CreateNoWindow = true;
                using (Process p = Process.Start(info))
                {
                    // Standard error is drained in the background while standard output is read to
                    // the end. Without this, a child that fills the error pipe would block while
                    // this thread waits on its output.
                    global::System.Threading.Tasks.Task<string> error = p.StandardError.ReadToEndAsync();
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    return output + error.Result;
                }
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return ex.Message;
            }
        }
    }
}
