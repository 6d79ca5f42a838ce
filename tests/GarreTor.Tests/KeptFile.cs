using System;
using System.IO;
using GarreTor.Utilities;

namespace GarreTor.Tests
{
    /// <summary>
    /// Runs a test that writes a machine- or user-wide file, then puts back the file that was there
    /// before (or removes the test's file when there was none).
    /// </summary>
    public static class KeptFile
    {
        public static void Keep(string path, Action test)
        {
            byte[] before = File.Exists(path) ? File.ReadAllBytes(path) : null;
            try
            {
                test();
            }
            finally
            {
                if (before != null)
                {
                    File.WriteAllBytes(path, before);
                }
                else if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }

        /// <summary>
        /// Keeps the licence file, and reloads the key afterwards.
        /// </summary>
        public static void KeepLicense(Action test)
        {
            try
            {
                Keep(GarreTorKey.LicenseFilePath, test);
            }
            finally
            {
                GarreTorKey.Refresh();
            }
        }
    }
}
