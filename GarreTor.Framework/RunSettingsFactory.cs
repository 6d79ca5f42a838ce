using System;
using System.IO;
using GarreTor.Framework.Configuration;
using GarreTor.Interfaces.Enumerations;

namespace GarreTor.Framework
{
    public static class RunSettingsFactory
    {
        /// <summary>
        /// Tells the test runner the covered executable is by its file name (mstest.exe,
        /// nunit-console*.exe); anything else, a service or IIS is a standalone application.
        /// </summary>
        public static KnownApplications DetermineCoveredApplication(ICoverageConfig settings)
        {
            if (!settings.HasCommandLineExe)
            {
                return KnownApplications.StandaloneApplication;
            }

            string name = Path.GetFileNameWithoutExtension(settings.CommandLineExe.Trim().Trim('"'));
            if (string.Equals(name, "mstest", StringComparison.OrdinalIgnoreCase))
            {
                return KnownApplications.MSTest;
            }
            if (name.StartsWith("nunit-console", StringComparison.OrdinalIgnoreCase))
            {
                return KnownApplications.NUnit;
            }
            return KnownApplications.StandaloneApplication;
        }
    }
}
