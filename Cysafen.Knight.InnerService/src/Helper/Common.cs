/*
 * Provides symmetric string encryption. Encrypt turns UTF-8 text into the Base64 form of a
 * Rijndael CBC ciphertext, and Decrypt reverses it. Both methods build their transform from the
 * same KEY and IV constants, so Decrypt(Encrypt(s)) returns s and equal inputs always give equal
 * outputs. Null or empty input short-circuits to null in both directions.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Cysafen.Knight.InnerService.Helper
{
    public class Common
    {
        #region 加密解密

        /// <summary>
        /// The UTF-8 byte lengths of KEY and IV must be ones Rijndael accepts. The IV must match
        /// the default 128-bit block, which is 16 bytes. Otherwise, assigning Key or IV throws.
        /// </summary>
        private const string KEY = "YOUR_16_BYTE_KEY";
        private const string IV = "YOUR_16_BYTE_IV_";

        /// <summary>
        /// Throws FormatException when the text is not valid Base64. Throws CryptographicException
        /// when the key, IV or data do not belong together and the PKCS7 padding check fails.
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            if (!string.IsNullOrEmpty(cipherText))
            {
                byte[] keyArray = Encoding.UTF8.GetBytes(KEY);
                byte[] ivArray = Encoding.UTF8.GetBytes(IV);
                byte[] toDecryptArray = Convert.FromBase64String(cipherText);

                using (RijndaelManaged rDel = new RijndaelManaged())
                {
                rDel.Key = keyArray;
                rDel.IV = ivArray;
                rDel.Mode = CipherMode.CBC;
                rDel.Padding = PaddingMode.PKCS7;

                using (ICryptoTransform cTransform = rDel.CreateDecryptor())
                {
                byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
                return Encoding.UTF8.GetString(resultArray);
                }
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 加密
        /// </summary>
        public static string Encrypt(string text)
        {
            // An empty string returns null, not an empty string, so the result is the same for
            // empty and null input.
            if (!string.IsNullOrEmpty(text))
            {
                using (RijndaelManaged rDel = new RijndaelManaged())
                {
                rDel.Mode = CipherMode.CBC;
                rDel.Padding = PaddingMode.PKCS7;

                byte[] keyArray = Encoding.UTF8.GetBytes(KEY);
                byte[] ivArray = Encoding.UTF8.GetBytes(IV);

                rDel.IV = ivArray;
                rDel.Key = keyArray;

                using (ICryptoTransform cTransform = rDel.CreateEncryptor())
                {

                byte[] bteText = Encoding.UTF8.GetBytes(text);
                // PKCS7 always pads up to the next 16-byte block. For example, 5 bytes of text
                // become 16 bytes (24 Base64 characters), and exactly 16 bytes become 32 (44
                // characters).
                byte[] resultArray = cTransform.TransformFinalBlock(bteText, 0, bteText.Length);

                return Convert.ToBase64String(resultArray);
                }
                }
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
}
