/*
 * Computes MD5 digests of UTF-8 strings and of files, wraps them in Md5Result, and compares
 * digests byte by byte. ToMd5String and CalculateString(...).AsString() give the same 32-character
 * lowercase hex text for the same input.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace OddishClientLib.Util
{
    public static class Md5
    {

        public static string ToMd5String(this string value)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(value));
                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < data.Length; i++)
                {
                    stringBuilder.Append(data[i].ToString("x2"));
                }

                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Any failure, such as a missing or locked file, gives an Md5Result around null: AsString
        /// returns "" and AsBytes returns null, so callers must check before use.
        /// </summary>
        public static Md5Result CalculateFile(string filePath)
        {
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
                    // ComputeHash reads the stream in blocks, so a large file is never loaded
                    // whole.
                    byte[] result = md5Hasher.ComputeHash(fs);

                    return new Md5Result(result);
                }
            }
            catch
            {
                return new Md5Result(null);
            }
        }

        public static Md5Result CalculateString(string str)
        {
            var byteStream = new UTF8Encoding().GetBytes(str);
            var hasher = (MD5) CryptoConfig.CreateFromName("MD5");

            return new Md5Result(hasher.ComputeHash(byteStream));
        }

        /// <summary>
        /// Returns false when the lengths differ or both are empty; otherwise it stops at the first
        /// byte that differs.
        /// </summary>
        public static bool Md5Compare(byte[] md5_1, byte[] md5_2)
        {
            var length_1 = md5_1.Length;
            var length_2 = md5_2.Length;

            if (length_1 != length_2 || length_1 == 0)
            {
                return false;
            }

            for (var i = 0; i < length_1; i++)
            {
                if (md5_1[i] != md5_2[i])
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Holds a digest or null, and returns it raw or as lowercase hex with BitConverter's dashes
    /// removed.
    /// </summary>
    public class Md5Result
    {
        private readonly byte[] result;
        
        public Md5Result(byte[] result)
        {
            this.result = result;
        }

        public byte[] AsBytes()
        {
            return result;
        }

        public string AsString()
        {
            return result == null ? "" : BitConverter.ToString(result).Replace("-", "").ToLowerInvariant();
        }
    }
}
