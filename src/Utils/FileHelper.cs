/*
 * Writes text to a file after creating its parent folder; the path is made absolute first, so a
 * bare file name resolves under the current directory.
 */
using System.IO;

namespace Utils
{
    /// <summary>
    /// 文件工具
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// 写入文本，目录不存在时创建
        /// </summary>
        public static void WriteAllText(string path, string text)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            File.WriteAllText(path, text);
        }
    }
}
