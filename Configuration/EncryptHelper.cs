/*
 * Computes a SHA-1 digest of a string, and encrypts and decrypts with TripleDES, carrying string
 * ciphertext as Base64. The text overloads turn the plaintext and key into bytes with a chosen
 * encoding, UTF-8 by default, and pass them to the byte overloads. The byte overloads hash the key
 * with MD5 to get the TripleDES key. Decrypt must therefore get the same key string and encoding
 * that Encrypt used.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Configuration
{
    public class EncryptHelper
    {
        #region 单项hash散列算法

        /// <summary>
        /// Returns the Base64 of the 20-byte SHA-1 digest, or an empty string for null or empty
        /// input. The bytes come from Encoding.Default, not the UTF-8 used below, so the result
        /// depends on that platform encoding.
        /// </summary>
        public static string SHA1Encrypt(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                var sha1 = new SHA1Managed();
                var data = Encoding.Default.GetBytes(str);
                var result = sha1.ComputeHash(data);
                sha1.Clear();
                return Convert.ToBase64String(result);
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion 单项hash散列算法

        #region 加密和解密

        private static Encoding _defaultEncoding = Encoding.UTF8;

        public static string Encrypt(string plaintext,string key="PLACEHOLDER_KEY")
        {
            return Encrypt(plaintext, key, _defaultEncoding);
        }

        public static string Encrypt(string plaintext, string key, Encoding encoding)
        {
            // A null plaintext or key throws here, because unlike Decrypt this method catches
            // nothing.
            byte[] bPlaintext = encoding.GetBytes(plaintext);
            byte[] bKey = encoding.GetBytes(key);
            return Convert.ToBase64String(EncryptHelper.Encrypt(bPlaintext, bKey));
        }

        public static byte[] Encrypt(byte[] plaintext, byte[] key)
        {
            TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
            // MD5 yields 16 bytes, which is a valid TripleDES key length, so a key string of any
            // length works; ECB mode takes no IV.
            des.Key = EncryptHelper.MakeMD5(key);
            des.Mode = CipherMode.ECB;
            return des.CreateEncryptor().TransformFinalBlock(plaintext, 0, plaintext.Length);
        }

        public static string Decrypt(string cipherText, string key = "PLACEHOLDER_KEY")
        {
            return Decrypt(cipherText, key, _defaultEncoding);
        }

        /// <summary>
        /// Any failure returns null instead of throwing: bad Base64, null input, or a wrong key
        /// that leaves invalid padding.
        /// </summary>
        public static string Decrypt(string cipherText, string key, Encoding encoding)
        {
            try
            {
                byte[] bCiphertext = Convert.FromBase64String(cipherText);
                byte[] bKey = encoding.GetBytes(key);
                return encoding.GetString(EncryptHelper.Decrypt(bCiphertext, bKey));
            }
            catch
            {
                return null;
            }
        }

        public static byte[] Decrypt(byte[] cipherText, byte[] key)
        {
            TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
            des.Key = EncryptHelper.MakeMD5(key);
            des.Mode = CipherMode.ECB;
            return des.CreateDecryptor().TransformFinalBlock(cipherText, 0, cipherText.Length);
        }

        public static byte[] MakeMD5(byte[] original)
        {
            MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
            byte[] keyhash = hashmd5.ComputeHash(original);
            hashmd5 = null;
            return keyhash;
        }
        #endregion
    }
}
