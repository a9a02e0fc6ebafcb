/*
 * Encrypts and decrypts strings as Base64 text with Rijndael, and splits a query string into
 * name/value pairs. Both cipher methods build a fresh PasswordDeriveBytes from the same key and
 * salt and draw 32 key bytes and then 16 IV bytes in that order, so they always derive the same
 * key and IV and each can reverse the other.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.IO;

namespace Evviria.WebReader.Common.Utils
{
    public static class EvviriaHttpUtils
    {
        private const string ENCRYPTION_KEY = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// The salt is the ASCII text of the key's character count: a 12-character key, for
        /// example, gives the bytes of "12".
        /// </summary>
        private static readonly byte[] SALT = Encoding.ASCII.GetBytes(ENCRYPTION_KEY.Length.ToString());

        public static string EncryptQueryString(string inputText)
        {
            RijndaelManaged rijndaelCipher = new RijndaelManaged();
            // Text is taken as UTF-16 bytes, and DecryptQueryString decodes with the same
            // encoding.
            byte[] plainText = Encoding.Unicode.GetBytes(inputText);
            PasswordDeriveBytes secretKey = new PasswordDeriveBytes(ENCRYPTION_KEY, SALT);

            using (ICryptoTransform encryptor = rijndaelCipher.CreateEncryptor(secretKey.GetBytes(32), secretKey.GetBytes(16)))
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(plainText, 0, plainText.Length);
                        cryptoStream.FlushFinalBlock();
                        // FlushFinalBlock writes the padded last block, so the stream must be read
                        // after it and not before.
                        return Convert.ToBase64String(memoryStream.ToArray());
                    }
                }
            }
        }

        public static string DecryptQueryString(string inputText)
        {
            RijndaelManaged rijndaelCipher = new RijndaelManaged();
            // Input that is not valid Base64 throws FormatException here, before any decryption.
            byte[] encryptedData = Convert.FromBase64String(inputText);
            PasswordDeriveBytes secretKey = new PasswordDeriveBytes(ENCRYPTION_KEY, SALT);

            using (ICryptoTransform decryptor = rijndaelCipher.CreateDecryptor(secretKey.GetBytes(32), secretKey.GetBytes(16)))
            {
                using (MemoryStream memoryStream = new MemoryStream(encryptedData))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        // Padding only adds bytes, so a buffer the size of the ciphertext is large
                        // enough for the plaintext.
                        byte[] plainText = new byte[encryptedData.Length];
                        int decryptedCount = cryptoStream.Read(plainText, 0, plainText.Length);
                        return Encoding.Unicode.GetString(plainText, 0, decryptedCount);
                    }
                }
            }
        }

        /// <summary>
        /// Splits on '&amp;' and then at the first '=' only, so "a=1&amp;b=x=y&amp;c" gives a=1 and
        /// b=x=y, and "c" is dropped because it has no '='. Values are not URL-decoded, and a
        /// repeated key gets another value under the same name.
        /// </summary>
        public static NameValueCollection String2NameValueCollection(string queryString)
        {
            NameValueCollection queryParamas = new NameValueCollection();
            string[] querySegments = Regex.Split(queryString, "&");
            foreach (string segment in querySegments)
            {
                string[] parts = segment.Split(new char[] { '=' }, 2);
                if (parts.Length == 2)
                {
                    queryParamas.Add(parts[0], parts[1]);
                }
            }

            return queryParamas;
        }
    }
}
