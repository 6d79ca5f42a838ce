using System;
using System.IO;
using GarreTor.Framework.Utilities;
using GarreTor.Interfaces.View;

namespace GarreTor.Tests
{
    /// <summary>
    /// A fresh folder per test, and the data files shipped beside the tests (the sample coverage loaded).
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

        public static ICoverageView SampleView()
        {
            return CoverageLoader.Load(Data("sample.coverage.xml"))[0];
        }
    }
}
