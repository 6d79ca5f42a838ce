using System;
using System.IO;

namespace GarreTor.Tests
{
    /// <summary>
    /// A fresh folder per test, and the data files shipped beside the tests.
    /// </summary>
    public static class TestFiles
    {
        public static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "garretor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }
    }
}
