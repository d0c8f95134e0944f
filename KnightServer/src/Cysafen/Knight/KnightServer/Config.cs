/*
 * Holds the server's port, limit IP and site root in KnightServer.cfg next to the executing
 * assembly. Every getter re-reads the file and every setter rewrites it in full, so no value is
 * cached and edits to the file take effect on the next read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Cysafen.Knight.KnightServer
{
    /// <summary>
    /// KnightServer 的设置：端口、限制IP、站点根目录，保存在 KnightServer.exe 旁边的 KnightServer.cfg（每行 名称=值）。
    /// </summary>
    internal static class Config
    {
        /// <summary>
        /// Used whenever PortNumber is missing, unparsable or not positive.
        /// </summary>
        private const int DefaultPort = 52188;
        /// <summary>
        /// Folder name searched for when RootPath is not configured.
        /// </summary>
        private const string InnerServiceFolder = "Cysafen.Knight.InnerService";

        private static string FilePath
        {
            get { return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "KnightServer.cfg"); }
        }

        #region 读写设置文件

        /// <summary>
        /// Keys are case-insensitive and both parts are trimmed, so " PortNumber = 8080 " gives key
        /// PortNumber and value 8080. Lines without '=' or starting with it are skipped, and a
        /// later duplicate key overwrites an earlier one.
        /// </summary>
        private static Dictionary<string, string> Read()
        {
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(FilePath))
            {
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    int i = line.IndexOf('=');
                    if (i > 0)
                        values[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
            }
            return values;
        }

        private static string Get(string name)
        {
            string value;
            // A missing key gives an empty string, never null.
            return Read().TryGetValue(name, out value) ? value : string.Empty;
        }

        private static void Set(string name, string value)
        {
            // Reads first so the other settings are kept.
            Dictionary<string, string> values = Read();
            values[name] = value;
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in values)
                lines.Add(pair.Key + "=" + pair.Value);
            // The file is rebuilt from the dictionary alone, so skipped lines such as comments are
            // lost and lines are written in the dictionary's enumeration order.
            File.WriteAllLines(FilePath, lines.ToArray());
        }

        #endregion

        public static string GetLimitIP()
        {
            return Get("LimitIP");
        }

        public static void SetLimitIP(string ip)
        {
            Set("LimitIP", ip);
        }

        public static int GetPortNumber()
        {
            int port;
            // For example "abc", "0" or "-5" all give 52188, while "8080" gives 8080.
            return int.TryParse(Get("PortNumber"), out port) && port > 0 ? port : DefaultPort;
        }

        public static void SetPortNumber(int port)
        {
            Set("PortNumber", port.ToString());
        }

        /// <summary>
        /// 内部 Web 服务（003）的目录：设置文件中的 RootPath，没有时为本程序所在目录往上找到的 003 目录。
        /// </summary>
        public static string GetRootPath()
        {
            // A configured RootPath is returned as given, without checking that it exists.
            string root = Get("RootPath");
            if (!string.IsNullOrEmpty(root))
                return root;
            DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            // Walks up from the executable's directory and at each level accepts either that
            // directory itself or a child with the folder name; for example, from X\Server\bin it
            // returns X\Cysafen.Knight.InnerService if that exists. The name comparison is
            // case-sensitive.
            for (; dir != null; dir = dir.Parent)
            {
                if (dir.Name == InnerServiceFolder)
                    return dir.FullName;
                if (Directory.Exists(Path.Combine(dir.FullName, InnerServiceFolder)))
                    return Path.Combine(dir.FullName, InnerServiceFolder);
            }
            // Reached only when the walk hits the drive root without a match.
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}
