/*
 * Turns a user name or password into a stored token: the SHA-256 of its UTF-8 bytes written as 64
 * lowercase hex characters, so equal inputs always give equal tokens.
 */
using System.Security.Cryptography;
using System.Text;

namespace Cysafen.Knight.Core.Common
{
    /// <summary>
    /// 加密管理
    /// </summary>
    public class EncryptManager
    {
        /// <summary>
        /// 把用户名或密码变成保存用的令牌（SHA-256，十六进制），同样的输入得到同样的令牌
        /// </summary>
        public static string EncryptTokenForPassword(string keyStr)
        {
            using (SHA256 sha = SHA256.Create())
            {
                StringBuilder builder = new StringBuilder();
                foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(keyStr)))
                {
                    // x2 pads each byte to two digits, e.g. 10 becomes 0a.
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
