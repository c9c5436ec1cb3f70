using System;
using System.Text;

namespace PelteRel.Rex.Web
{
    /// <summary>
    /// This class obfuscates and deobfuscates strings so the plaintext values (e.g. tokens) are never stored inside files on devices.
    /// </summary>
    public static class Security
    {
        /// <summary>
        /// Obfuscates the specified plain text using base64 obfuscation.
        /// </summary>
        /// <param name="plainText">The plain text.</param>
        /// <returns>The obfuscated text</returns>
        public static string ObfuscateText(string plainText)
        {
            // Base64 without a key, so the round trip returns the input exactly. Example: "ab"
            // becomes "YWI=". A null input throws.
            var textBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(textBytes);
        }

        /// <summary>
        /// Deobfuscates the text.
        /// </summary>
        /// <param name="obfuscatedText">The obfuscated text.</param>
        /// <returns>The original plain text</returns>
        public static string DeobfuscateText(string obfuscatedText)
        {
            // Input that is not valid Base64 throws FormatException.
            var textBytes = Convert.FromBase64String(obfuscatedText);
            return Encoding.UTF8.GetString(textBytes);
        }
    }
}
