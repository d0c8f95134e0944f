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
                string _encrepted = cipherText;
                if (cipherText != null)
                {
                    for (int i = 0; i < (cipherText.Length + 10) / 11; i++)
                    {
                        _encrepted = _encrepted.Remove((i * 10) - i, 1);
                    }
                    retVal = _encrepted;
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
                string original = text;
                string _encrepst = original;
                string guid = Guid.NewGuid().ToString();
                for (int i = 0; i < _encrepst.Length; i++)
                {
                    if (i % 10 == 0)
                    {
                        Random rd = new Random((int)(DateTime.Now.Ticks >> (i / 10)));
                        int num = rd.Next(0, 15);
                        string ins = guid.Substring(num, 1);
                        original = original.Insert(i, ins);
                    }
                }

                return original;
            }
            else
            {
                return null;
            }
        }
    }
}
