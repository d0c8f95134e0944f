/*
 * Builds a fixed list of system folders from the SystemDrive and SystemRoot environment variables.
 * Each folder that exists is passed to FileSecurityOper.setAdminACLByPath, with a progress message
 * posted through GlobalEvent.SetMsg before each folder and a final count at the end.
 */
using System;
using System.IO;

namespace Cysafen.Knight.Core.Security
{
    /// <summary>
    /// 系统目录的权限设置
    /// </summary>
    public class SecurityPolicy
    {
        /// <summary>
        /// 只让 Administrators 和 SYSTEM 访问的系统目录（不存在的跳过）
        /// </summary>
        private static string[] SysDirs()
        {
            // The separator is appended so that Path.Combine yields a rooted path such as
            // C:\Documents and Settings rather than the drive-relative C:Documents and Settings.
            string drive = Environment.GetEnvironmentVariable("SystemDrive") + Path.DirectorySeparatorChar;
            // When SystemRoot is missing this becomes empty, and the repair entry is then the
            // relative path "repair".
            string windows = Environment.GetEnvironmentVariable("SystemRoot") ?? string.Empty;
            return new string[] { Path.Combine(drive, "Documents and Settings"), Path.Combine(drive, "RECYCLER"),
                Path.Combine(drive, "System Volume Information"), Path.Combine(windows, "repair") };
        }

        /// <summary>
        /// 逐个设置系统目录的权限；进度按当前线程名记入 GlobalEvent（由 GetMsg 读取）
        /// </summary>
        public static void SetSysDir()
        {
            string[] dirs = SysDirs();
            int done = 0;
            for (int i = 0; i < dirs.Length; i++)
            {
                if (!Directory.Exists(dirs[i]))
                {
                    continue;
                }
                // The counter uses i + 1 over the full list length, so skipped folders still take
                // a number: with four entries and only the third present, the message shows 3/4.
                GlobalEvent.SetMsg(string.Format("正在设置目录权限（{0}/{1}）：{2}", i + 1, dirs.Length, dirs[i]));
                if (FileSecurityOper.setAdminACLByPath(dirs[i]))
                {
                    done++;
                }
            }
            // done counts only the folders that existed and for which the ACL call returned true.
            GlobalEvent.SetMsg(string.Format("系统目录权限设置完成，共设置{0}个目录", done));
        }
    }
}
