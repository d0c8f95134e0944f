/*
 * Builds random alphanumeric passwords from a cryptographic generator, and appends a suffix to a
 * string only when it is missing.
 */
using System.Security.Cryptography;
using System.Text;

namespace Cysafen.Knight.Core.Common
{
    /// <summary>
    /// 字符串工具
    /// </summary>
    public class StringUtility
    {
        private const string Chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        /// <summary>
        /// 随机字符串（字母和数字），用作账户密码
        /// </summary>
        /// <param name="length">长度</param>
        public static string RandomStr(int length)
        {
            byte[] bytes = new byte[length];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            StringBuilder builder = new StringBuilder(length);
            foreach (byte b in bytes)
            {
                // Each random byte picks one of the 62 characters by remainder, e.g. byte 200
                // gives 200 % 62 = 14, which is 'o'.
                builder.Append(Chars[b % Chars.Length]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// 保证字符串以 end 结尾，不是时补上
        /// </summary>
        public static string StringEndWith(string str, string end)
        {
            // An empty end always counts as present, so str comes back unchanged.
            return str.EndsWith(end) ? str : str + end;
        }
    }
}
