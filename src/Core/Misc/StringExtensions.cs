using System;

namespace Carbon.Core
{
    public static class StringExtensions
    {
        /// <summary>
        /// False for null, empty or all-whitespace text, which Unity's name and path lookups
        /// cannot use.
        /// </summary>
        public static bool IsValidArgForUnityEngineApi(this string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Ordinal comparison ignoring case; either side may be null.
        /// </summary>
        public static bool EqualsIgnoreCaseN(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }
    }
}
