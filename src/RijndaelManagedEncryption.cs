/*
 * Encrypts and decrypts strings under a password. Each encryption draws a fresh salt, so the same
 * text and key give different output every time. Decryption splits the salt back off the front to
 * derive the same key and IV.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SMSPanel.Common
{
    /// <summary>
    /// AES (CBC) with key and IV derived from the key by Rfc2898DeriveBytes and a random salt,
    /// which travels in front of the cipher text; Base64 out.
    /// </summary>
    public static class RijndaelManagedEncryption
    {
        /// <summary>
        /// Both methods rely on this length to place the salt ahead of the cipher text and to split
        /// it off again.
        /// </summary>
        private const int SaltSize = 16;

        public static string EncryptRijndael(string text, string key)
        {
            var salt = new byte[SaltSize];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(salt);

            using (var rijndael = CreateRijndael(key, salt))
            using (var encryptor = rijndael.CreateEncryptor())
            {
                var plain = Encoding.UTF8.GetBytes(text);
                var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                // For a 5-byte text, PKCS7 pads the plain text to one 16-byte block, and 16 salt
                // bytes plus 16 cipher bytes make 32 bytes, or 44 Base64 characters.
                return Convert.ToBase64String(salt.Concat(cipher).ToArray());
            }
        }

        public static string DecryptRijndael(string cipherText, string key)
        {
            var all = Convert.FromBase64String(cipherText);
            using (var rijndael = CreateRijndael(key, all.Take(SaltSize).ToArray()))
            using (var decryptor = rijndael.CreateDecryptor())
            {
                // Input shorter than 16 bytes gives a negative count and throws; a wrong key
                // usually fails the PKCS7 padding check and throws CryptographicException.
                var plain = decryptor.TransformFinalBlock(all, SaltSize, all.Length - SaltSize);
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static RijndaelManaged CreateRijndael(string key, byte[] salt)
        {
            // 1000 iterations with this constructor's default HMAC-SHA1; changing either leaves
            // existing cipher texts undecryptable.
            using (var derive = new Rfc2898DeriveBytes(key, salt, 1000))
            {
                var rijndael = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 };
                // Key and IV come from one derived stream: the first 32 bytes are the key
                // (AES-256) and the next 16 are the IV, so swapping these calls would break
                // decryption of existing data.
                rijndael.Key = derive.GetBytes(32);
                rijndael.IV = derive.GetBytes(16);
                return rijndael;
            }
        }
    }
}
