using System;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Security;

namespace OddishClientLib.Util
{
    public class RSA
    {
        /// <returns>Item1: PrivateKey, Item2: PublicKey</returns>
        public static Tuple<string, string> GenerateRSAKeys()
        {
            var csp = new RSACryptoServiceProvider(2048);
            var publicKey = csp.ToXmlString(false);
            var privateKey = csp.ToXmlString(true);

            return Tuple.Create(privateKey, publicKey);
        }

        /// <param name="xmlPublicKey"> Public Key </param>
        /// <param name="plainText"> 원본 평문자열 </param>
        /// <returns> Public Key로 암호화된 문자열, Base64로 Encoding함. </returns>
        public static string EncryptByPublicKey(string xmlPublicKey, string plainText)
        {
            var csp = new RSACryptoServiceProvider();
            csp.FromXmlString(xmlPublicKey);
            // false selects PKCS#1 v1.5 padding, which limits input to the key size minus 11
            // bytes. A 2048-bit key gives 245 UTF-8 bytes.
            return Convert.ToBase64String(csp.Encrypt(Encoding.UTF8.GetBytes(plainText), false));
        }

        /// <param name="xmlPrivateKey"> Private Key </param>
        /// <param name="cipherText"> Private Key로 암호화되고 Base64로 Encoding된 문자열 </param>
        /// <returns> 원본 평문자열 </returns>
        public static string DecryptByPrivateKey(string xmlPrivateKey, string cipherText)
        {
            var csp = new RSACryptoServiceProvider();
            csp.FromXmlString(xmlPrivateKey);
            // Uses the same v1.5 padding as EncryptByPublicKey, so it reads that method's output.
            return Encoding.UTF8.GetString(csp.Decrypt(Convert.FromBase64String(cipherText), false));
        }

        /// <param name="xmlPrivateKey"> Private Key </param>
        /// <param name="plainText"> 원본 평문 </param>
        /// <returns> Private Key로 암호화된 문자열, Base64로 Encoding함. </returns>
        public static string EncryptByPrivateKey(string xmlPrivateKey, string plainText)
        {
            var csp = new RSACryptoServiceProvider();
            csp.FromXmlString(xmlPrivateKey);
            var keyPair = DotNetUtilities.GetKeyPair(csp);

            var cipher = CipherUtilities.GetCipher("RSA/ECB/PKCS1Padding");
            cipher.Init(true, keyPair.Private);
            byte[] buffer = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(cipher.DoFinal(buffer));
        }

        /// <param name="xmlPublicKey"> Public Key </param>
        /// <param name="cipherText"> Public Key로 암호화되고 Base64로 Encoding된 문자열 </param>
        /// <returns> 원본 평문 </returns>
        public static string DecryptByPublicKey(string xmlPublicKey, string cipherText)
        {
            var csp = new RSACryptoServiceProvider();
            csp.FromXmlString(xmlPublicKey);

            // Only the public parameters are exported, so the public-key XML alone is enough here.
            AsymmetricKeyParameter publicKey = DotNetUtilities.GetRsaPublicKey(csp.ExportParameters(false));

            var cipher = CipherUtilities.GetCipher("RSA/ECB/PKCS1Padding");
            cipher.Init(false, publicKey);
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            byte[] data = cipher.DoFinal(cipherBytes);

            return Encoding.UTF8.GetString(data);
        }
    }
}
