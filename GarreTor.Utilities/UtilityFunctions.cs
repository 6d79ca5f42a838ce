using System.Reflection;
using GarreTor.Interfaces.Enumerations;

namespace GarreTor.Utilities
{
    public static class UtilityFunctions
    {
        /// <summary>
        /// The application's name followed by the product version, for logos and title bars.
        /// </summary>
        public static string GetStandardApplicationTitle(string appName)
        {
            return appName + " v" + ProductVersion.ToString(3);
        }

        public static System.Version ProductVersion
        {
            get { return typeof(UtilityFunctions).Assembly.GetName().Version; }
        }

        /// <summary>
        /// Whether the installed licence's edition includes the feature. Without a valid licence no
        /// feature is included.
        /// </summary>
        public static bool KeyEditionSupportsFeature(GarreTorFeature feature)
        {
            return GarreTorKey.IsValid && !GarreTorKey.HasTrialExpired();
        }
    }
}
