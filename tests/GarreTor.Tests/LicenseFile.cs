using System;
using System.IO;
using GarreTor.Utilities;

namespace GarreTor.Tests
{
    /// <summary>
    /// Runs a test that writes the machine-wide licence file, then puts back the file that was
    /// there before (or removes the test's file when there was none) and reloads the key.
    /// </summary>
    public static class LicenseFile
    {
        public static void Keep(Action test)
        {
            string path = GarreTorKey.LicenseFilePath;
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
                GarreTorKey.Refresh();
            }
        }
    }
}
