/*
 * Builds JWT signing algorithms from a certificate supplied by a caller's delegate. Create handles
 * RS256 only; every other JwtHashAlgorithm value, HMAC ones included, raises NotSupportedException
 * naming that value.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace JWT.Algorithms
{
    public sealed class RSAlgorithmFactory : HMACSHAAlgorithmFactory
    {
        /// <summary>
        /// Invoked on each RS256 Create call, so each returned algorithm gets whatever certificate
        /// the delegate yields at that moment.
        /// </summary>
        private readonly Func<X509Certificate2> _certFactory;

        public RSAlgorithmFactory(Func<X509Certificate2> certFactory)
        {
            _certFactory = certFactory;
        }

        public override IJwtAlgorithm Create(JwtHashAlgorithm algorithm)
        {
            switch (algorithm)
            {
                case JwtHashAlgorithm.RS256:
                    return new RS256Algorithm(_certFactory());
                default:
                    throw new NotSupportedException(string.Format("For algorithm {0} please use the appropriate factory by implementing {1}",
                        Enum.GetName(typeof(JwtHashAlgorithm), algorithm), "IAlgorithmFactory"));
            }
        }
    }
}
