using System.Globalization;
using System.IO;
using System.Windows.Controls;

namespace GarreTor.Explorer.ValidationRules
{
    /// <summary>
    /// Checks a ';'-separated include or exclude list before it reaches the run settings: each
    /// entry (assembly, attribute, type, method or file pattern, '*' and '?' allowed) ends up on
    /// the command line, so quotes and other characters no path or name may hold are refused.
    /// </summary>
    public class PreCoverageFilterValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var text = value as string;
            if (!string.IsNullOrEmpty(text))
            {
                foreach (string entry in text.Split(';'))
                {
                    int bad = entry.IndexOfAny(Path.GetInvalidPathChars());
                    if (bad >= 0)
                    {
                        return new ValidationResult(false, string.Format(CultureInfo.CurrentCulture,
                            "'{0}' may not hold the character '{1}'.", entry.Trim(), entry[bad]));
                    }
                }
            }
            return ValidationResult.ValidResult;
        }
    }
}
