/*
 * Extracts every entry of a zip archive under a target directory, recreating its folder layout and
 * overwriting files of the same name.
 */
using System.IO;
using System.IO.Compression;

namespace Cysafen.Knight.Core.Compress
{
    /// <summary>
    /// Zip压缩包
    /// </summary>
    public class FileZip
    {
        /// <summary>
        /// 把Zip解压到目标目录，同名文件被覆盖；压缩包不存在或损坏时抛出异常（调用方据此返回false）
        /// </summary>
        /// <param name="source">Zip路径</param>
        /// <param name="target">解压到的目录</param>
        public void UnZip(string source, string target)
        {
            using (ZipArchive zip = ZipFile.OpenRead(source))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string path = Path.GetFullPath(Path.Combine(target, entry.FullName));
                    // Entries whose name ends in a slash are folders and have no content to
                    // extract.
                    if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                    {
                        Directory.CreateDirectory(path);
                        continue;
                    }
                    // ExtractToFile does not create missing folders, so the parent is made first.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    entry.ExtractToFile(path, true);
                }
            }
        }
    }
}
