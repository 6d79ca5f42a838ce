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
    }
}
