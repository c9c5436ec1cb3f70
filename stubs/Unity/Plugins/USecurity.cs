// Stand-in for the asset store plug-in "USecurity": MD5 hashing and password based AES, built on
// System.Security.Cryptography.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Assets.USecurity
{
    public static class Md5
    {
        /// <summary>Lower-case hex MD5 of the UTF-8 text.</summary>
        public static string ComputeHash(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
    }

    /// <summary>
    /// AES-CBC with key, IV and MAC key derived from the password (PBKDF2), so the same text and
    /// password always give the same result, as callers that hash the saved value rely on. The
    /// result is base64 of the cipher text and an HMAC over it, so a wrong password throws
    /// CryptographicException instead of giving garbage.
    /// </summary>
    public static class AES
    {
        private const int MacSize = 32, Iterations = 10000;

        public static string Encrypt(string text, string password)
        {
            var keys = DeriveKeys(password);
            using (var aes = Aes.Create())
            {
                aes.Key = keys[..32];
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), keys[32..48]);
                return Convert.ToBase64String(cipher.Concat(HMACSHA256.HashData(keys[48..], cipher)).ToArray());
            }
        }

        public static string Decrypt(string text, string password)
        {
            var data = Convert.FromBase64String(text);
            if (data.Length < MacSize)
                throw new CryptographicException("Cipher text too short");

            var keys = DeriveKeys(password);
            var cipher = data.AsSpan(0, data.Length - MacSize);
            if (!CryptographicOperations.FixedTimeEquals(HMACSHA256.HashData(keys[48..], cipher), data.AsSpan(cipher.Length)))
                throw new CryptographicException("Wrong password or damaged cipher text");

            using (var aes = Aes.Create())
            {
                aes.Key = keys[..32];
                return Encoding.UTF8.GetString(aes.DecryptCbc(cipher, keys[32..48]));
            }
        }

        private static byte[] DeriveKeys(string password)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password, Encoding.UTF8.GetBytes("USecurity.AES"), Iterations, HashAlgorithmName.SHA256, 80);
        }
    }
}
