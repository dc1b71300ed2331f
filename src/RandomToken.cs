/*
 * Builds a short numeric code from digits chosen with a cryptographic random number generator.
 */
using System;
using System.Security.Cryptography;

namespace SMSPanel.Common
{
    public static class RandomToken
    {
        public static string GetRandomNumber()
        {
            var chars = "0123456789";
            var stringChars = new char[8];

            using (var random = RandomNumberGenerator.Create())
            {
                var buffer = new byte[4];
                // Fills the first seven of eight slots, leaving the last as the default char.
                for (var i = 0; i < 7; i++)
                {
                    random.GetBytes(buffer);
                    // Each digit is a random 32-bit value modulo 10.
                    stringChars[i] = chars[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)chars.Length)];
                }
            }

            var finalString = new string(stringChars);
            // Dropping the last two characters removes the unfilled slot and one digit, so the
            // result is always six digits.
            return finalString.Remove(finalString.Length - 2);
        }
    }
}
