using System.Security.Cryptography;

namespace JWT.Algorithms
{
    /// <summary>
    ///     Implementation of the HMAC SHA-256 algorithm.
    /// </summary>
    public sealed class HMACSHA256Algorithm : IJwtAlgorithm
    {
        /// <summary>
        ///     Perform a SHA256 Hash on the provided data.
        /// </summary>
        /// <param name="key">The key to sign the bytes with.</param>
        /// <param name="bytesToSign">The bytes to hash.</param>
        /// <returns>A Hash of the bytes provided.</returns>
        public byte[] Sign(byte[] key, byte[] bytesToSign)
        {
            // A new instance per call keeps no state between calls. The output is always 32 bytes,
            // and keys longer than 64 bytes are hashed first.
            using (var sha = new HMACSHA256(key))
            {
                return sha.ComputeHash(bytesToSign);
            }
        }

        /// <summary>
        ///     The name of the Hashing Algorithm (HMAC SHA-256)
        /// </summary>
        public string Name => JwtHashAlgorithm.HS256.ToString();

        /// <summary>
        ///     Gets a value indicating whether this algorithm is an Asymmetric algorithm.
        /// </summary>
        public bool IsAsymmetric { get; }
    }
}
