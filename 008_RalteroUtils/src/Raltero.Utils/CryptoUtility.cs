using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Raltero.Utils
{
    /// <summary>
    /// Hashes, signatures and password encryption for the platform's requests.
    /// </summary>
    public static class CryptoUtility
    {
        /// <summary>
        /// Gets or sets the platform certificate whose public key encrypts passwords.
        /// </summary>
        public static X509Certificate2 Certificate { get; set; }

        public static byte[] ComputeMd5Hash(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(Encoding.UTF8.GetBytes(text));
            }
        }

        public static string ComputeMd5HashString(string text)
        {
            return ByteArrayToHexString(ComputeMd5Hash(text));
        }

        public static string ComputeMd5HashString(Stream stream)
        {
            using (MD5 md5 = MD5.Create())
            {
                return ByteArrayToHexString(md5.ComputeHash(stream));
            }
        }

        public static string ComputeMd5HashStringOfFile(string filePath)
        {
            using (FileStream stream = File.OpenRead(filePath))
            {
                return ComputeMd5HashString(stream);
            }
        }

        /// <summary>
        /// Lower case hex digits of the bytes.
        /// </summary>
        public static string ByteArrayToHexString(byte[] bytes)
        {
            var hex = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                hex.Append(b.ToString("x2"));
            }
            return hex.ToString();
        }

        /// <summary>
        /// HMAC-SHA256 of the data under the key (both UTF-8), as lower case hex, or base64 when asked.
        /// </summary>
        public static string HMACUsingSHA256(string key, string data, bool base64Encode)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                byte[] signature = hmac.ComputeHash(Encoding.UTF8.GetBytes(data));
                return base64Encode ? Convert.ToBase64String(signature) : ByteArrayToHexString(signature);
            }
        }

        /// <summary>
        /// Encrypts the text (UTF-8) with the RSA public key of the <see cref="Certificate"/> (PKCS#1 v1.5), as base64.
        /// </summary>
        public static string EncryptWithCertificate(string text)
        {
            if (Certificate == null)
            {
                throw new InvalidOperationException("No platform certificate to encrypt with");
            }

            using (RSA rsa = Certificate.GetRSAPublicKey())
            {
                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(text), RSAEncryptionPadding.Pkcs1));
            }
        }
    }
}
