using System;

namespace DalnoTro.OpenVPNNetworkSdk.Extensions
{
    /// <summary>
    /// Ordinal, case-insensitive comparisons for the management interface's text lines.
    /// </summary>
    internal static class StringExtensions
    {
        /// <summary>
        /// Ordinal comparison ignores the machine's culture, so protocol keywords match the same
        /// way under any locale.
        /// </summary>
        public static bool StartsWithIgnoringCase(this string value, string prefix)
            => value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);

        public static bool ContainsIgnoringCase(this string value, string part)
            => value.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;

        public static bool EqualsIgnoringCase(this string value, string other)
            => string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
    }
}
