using System.Globalization;

namespace Chaos.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Substring test using the invariant culture and the given compare options, e.g.
        /// CompareOptions.OrdinalIgnoreCase for a case-insensitive search.
        /// </summary>
        public static bool Contains(this string source, string value, CompareOptions options)
        {
            return CultureInfo.InvariantCulture.CompareInfo.IndexOf(source, value, options) >= 0;
        }

        /// <summary>
        /// Joins the items as an English list: "a", "a and b", "a, b and c".
        /// </summary>
        public static string ToSentence(this string[] items)
        {
            if (items.Length == 1)
            {
                return items[0];
            }
            return string.Join(", ", items, 0, items.Length - 1) + " and " + items[items.Length - 1];
        }
    }
}
