/*
 * Lists, finds, restarts and kills local processes by name or id through
 * System.Diagnostics.Process. Lookups by name go through GetProcessByName, which takes the first
 * match, so ExistProcess, GetPathByName and ReStartProcess all act on that one process. Failures
 * while listing, reading descriptions, restarting or killing are logged with LogFile.Error and
 * become false, an empty string or a skipped entry instead of an exception.
 */
using System;
using System.Diagnostics;
using System.Collections;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.System
{
    public class SystemProcess
    {
      /// <summary>
      /// 通过名称获取进程。
      /// </summary>
      /// <param name="processName"></param>
      public static Process GetProcessByName(string processName) {


          // The name is given without the ".exe" extension. When several processes share it, only
          // the first element of the array is used, and no match gives null.
          Process[] procs = Process.GetProcessesByName(processName);
          if (procs.Length > 0)
          {
              return procs[0];
          }
          return null;
      }
      /// <summary>
      /// 进程列表
      /// </summary>
      /// <returns></returns>
      public static ArrayList ProcessList()
      {
          ArrayList result = new ArrayList();
          Process[] processes = Process.GetProcesses();
          foreach (Process p in processes)
          {
              // Each process has its own try, so one whose properties can't be read is logged and
              // left out while the rest are still listed. StartTime, for example, often throws for
              // processes the caller can't open.
              try
              {
                  ProcessInfo info = new ProcessInfo();
                  info.PID = p.Id;
                  info.ProcessName = p.ProcessName;
                  info.Description = GetProcessDescription(p);
                  // The working set is stored in kilobytes: 52,428,800 bytes becomes 51200.
                  info.MemoryUsed = (int)(p.WorkingSet64 / 1024);
                  info.StartTime = p.StartTime;
                  result.Add(info);
              }
              catch (Exception ex)
              {
                  Logs logs = new Logs();
                  logs.WriteLog(LogFile.Error, ex.Message);

              }
          }
          return result;
      }
      private static string GetProcessDescription(Process process)
      {
          try
          {
              // MainModule throws when the module can't be read, and the catch then yields an
              // empty description, so the process is still listed. Otherwise the text is
              // ProductName, "v" and FileVersion, then Comments and CompanyName, joined with
              // full-width punctuation.
              FileVersionInfo info = process.MainModule.FileVersionInfo;
              return string.Format("{0}v{1}，{2}。{3}。", info.ProductName, info.FileVersion, info.Comments, info.CompanyName);
          }
          catch (Exception ex)
          {
              Logs logs = new Logs();
              logs.WriteLog(LogFile.Error, ex.Message);
              return string.Empty;
          }
      }
      /// <summary>
      /// 进程是否存在。
      /// </summary>
      /// <param name="processName">进程名称</param>
      public static bool ExistProcess(string processName) {

          return (GetProcessByName(processName) != null);

      }
      /// <summary>
      /// 通过进程名获取进程信息
      /// </summary>
      /// <param name="processName"></param>
      /// <returns></returns>
      public static string GetPathByName(string processName)
      {
          Process proc = GetProcessByName(processName);
          if (proc != null)
          {
              // MainModule is read outside any try here, so an access failure reaches the caller
              // rather than becoming null.
              return proc.MainModule.FileName;
          }
          return null;
      }

      /// <summary>
      /// 重启进程。
      /// </summary>
      /// <param name="processName">进程名</param>
      public static bool ReStartProcess(string processName) {
          try
          {
              // An unknown name leaves proc null, so the next line throws and the catch returns
              // false. The path is read before Kill because MainModule can't be read once the
              // process has exited. The new instance starts without the old command-line
              // arguments.
              Process proc = GetProcessByName(processName);
              string path = proc.MainModule.FileName;
              proc.Kill();
              proc.WaitForExit();
              Process.Start(path);
              return true;
          }
          catch (Exception ex)
          {
              Logs logs = new Logs();
              logs.WriteLog(LogFile.Error, ex.Message);
              return false;
          }
      }
      /// <summary>
      /// 结束进程(通过进程名)，并等它们退出
      /// </summary>
      /// <param name="processName"></param>
      public static bool Kill(string processName)
      {
          try
          {
              // Every process with the name is killed and waited for in turn. An empty match
              // returns true. A failure stops the loop and returns false, and the processes killed
              // before it stay gone.
              Process[] procs = Process.GetProcessesByName(processName);
              foreach (Process proc in procs)
              {
                  proc.Kill();
                  proc.WaitForExit();
              }
              return  true;
          }
          catch (Exception ex)
          {
              Logs logs = new Logs();
              logs.WriteLog(LogFile.Error, ex.Message);
              return false;
          }
      }
      /// <summary>
      /// 结束进程（通过进程ID）
      /// </summary>
      /// <returns></returns>
      public static bool Kill(int pid)
      {
          try
          {
              // Unlike the name overload, this returns without waiting for the process to exit. An
              // unknown id throws ArgumentException, which becomes false.
              Process proc = Process.GetProcessById(pid);
              proc.Kill();
                return true;
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return false;
            }
        }
    }
}
