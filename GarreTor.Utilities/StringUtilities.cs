using System.Text.RegularExpressions;

namespace GarreTor.Utilities
{
    public static class StringUtilities
    {
        /// <summary>
        /// True for null, empty or all-white-space text.
        /// </summary>
        public static bool IsStringMissing(string value)
        {
            return value == null || value.Trim().Length == 0;
        }

        /// <summary>
        /// Matches text against a filter pattern. With <paramref name="wildcard"/> the pattern is a
        /// whole-text wildcard match, ignoring case, where '*' stands for any run of characters and
        /// '?' for one; otherwise the pattern is a regular expression that may match anywhere.
        /// </summary>
        public static bool IsMatchingString(string text, string pattern, bool wildcard)
        {
            if (text == null || pattern == null)
            {
                return false;
            }
            if (!wildcard)
            {
                return Regex.IsMatch(text, pattern);
            }
            string regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return Regex.IsMatch(text, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
