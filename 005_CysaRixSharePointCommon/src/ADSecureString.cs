/*
 * Encrypts text with AES under a fixed key and IV held as Base64 constants and returns the
 * ciphertext as Base64. Decrypt turns such Base64 back into the original text. The two methods
 * share only those constants, so earlier ciphertext decrypts only while the constants stay the
 * same. Both use the provider's default mode and padding.
 */
namespace CysaRix.SharePoint.Common
{
    using System;
    using System.Text;
    using System.IO;
    using System.Security.Cryptography;

    public static class ADSecureString
    {
        /// <summary>
        /// Key and IV are decoded from Base64 on every call. The decoded sizes must suit AES, or
        /// creating the transform throws.
        /// </summary>
        private const string Encrypt_KEY = "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=";
        private const string Encrypt_IV = "AAAAAAAAAAAAAAAAAAAAAA==";
        private const string Encrypt_DES = "CHANGEME";
        public static string Encrypt(string text)
        {
            string encryptedString = "";
            using (AesCryptoServiceProvider myAes = new AesCryptoServiceProvider())
            {
                byte[] key = Convert.FromBase64String(Encrypt_KEY);
                byte[] iv = Convert.FromBase64String(Encrypt_IV);
                byte[] encrypted;
                byte[] toEncryptArray;
                toEncryptArray = System.Text.Encoding.UTF8.GetBytes(text);

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt =
                               new CryptoStream(msEncrypt, myAes.CreateEncryptor(key, iv),
                                                                  CryptoStreamMode.Write))
                    {
                        csEncrypt.Write(toEncryptArray, 0, toEncryptArray.Length);
                        // FlushFinalBlock pads and writes the last block. Reading the memory
                        // stream before this would lose the tail of the ciphertext.
                        csEncrypt.FlushFinalBlock();
                        encrypted = msEncrypt.ToArray();
                        encryptedString = Convert.ToBase64String(encrypted);
                    }
                }
            }
            return encryptedString;
        }

        /// <summary>
        /// The input must be Base64 produced by Encrypt. Bad Base64 makes Convert throw
        /// FormatException, and ciphertext made under another key or with damaged padding throws
        /// CryptographicException.
        /// </summary>
        public static string Decrypt(string text)
        {
            string decryptedString = "";

            using (AesCryptoServiceProvider myAes = new AesCryptoServiceProvider())
            {
                byte[] key = Convert.FromBase64String(Encrypt_KEY);
                byte[] iv = Convert.FromBase64String(Encrypt_IV);
                byte[] cipherText = Convert.FromBase64String(text);

                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt =
                             new CryptoStream(msDecrypt, myAes.CreateDecryptor(key, iv),
                                                              CryptoStreamMode.Read))
                    {
                        // Padding is stripped on decryption, so the plaintext is never longer than
                        // the ciphertext and this buffer is large enough.
                        byte[] fromEncryption = new byte[cipherText.Length];
                        int read = csDecrypt.Read(fromEncryption, 0, fromEncryption.Length);
                        decryptedString = Encoding.UTF8.GetString(fromEncryption, 0, read);
                    }
                }
            }
            return decryptedString;
        }
    }
}
