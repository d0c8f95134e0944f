/*
 * Disguises a string by inserting a filler character every ten positions, and strips the fillers
 * out again. Both methods depend on the same spacing, and both return null for null or empty
 * input.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Cysafen.Knight.InnerService.Helper
{
    public class CustomAlgorithm
    {
        public static string Decrypt(string cipherText)
        {
            if (!string.IsNullOrEmpty(cipherText))
            {
                string retVal = string.Empty;
                string decrypted = cipherText;
                if (cipherText != null)
                {
                    // The cipher is n + ceil(n/10) characters long, so (Length + 10) / 11 gives
                    // the number of fillers. For example, 11 characters become 13, and (13 + 10) /
                    // 11 = 2 removals.
                    for (int i = 0; i < (cipherText.Length + 10) / 11; i++)
                    {
                        // Each removal shifts later characters one place left, so index 9i hits
                        // original positions 0, 10, 20.
                        decrypted = decrypted.Remove((i * 10) - i, 1);
                    }
                    retVal = decrypted;
                }

                return retVal;
            }
            else
            {
                return null;
            }
        }

        public static string Encrypt(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                string encrypted = text;
                string guid = Guid.NewGuid().ToString();
                for (int i = 0; i < text.Length; i++)
                {
                    // i indexes the growing string, so fillers land at positions 0, 10, 20 of the
                    // result.
                    if (i % 10 == 0)
                    {
                        Random rd = new Random((int)(DateTime.Now.Ticks >> (i / 10)));
                        // The filler is one of the GUID string's first 15 characters.
                        int num = rd.Next(0, 15);
                        string ins = guid.Substring(num, 1);
                        encrypted = encrypted.Insert(i, ins);
                    }
                }

                return encrypted;
            }
            else
            {
                return null;
            }
        }
    }
}
