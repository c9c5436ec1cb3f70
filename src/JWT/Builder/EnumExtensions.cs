/*
 * Maps HeaderName and ClaimName values to their wire names by reading the DescriptionAttribute on
 * the enum member, and falls back to the member's own name when it has none.
 */
using System.ComponentModel;
using System.Reflection;

namespace JWT.Builder
{
    internal static class EnumExtensions
    {
        public static string GetHeaderName(this HeaderName value)
        {
            return GetDescription(value);
        }

        public static string GetPublicClaimName(this ClaimName value)
        {
            return GetDescription(value);
        }

        private static string GetDescription(object value)
        {
            var attribute = value.GetType()
                .GetField(value.ToString())
                .GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? value.ToString();
        }
    }
}
