using System.IO;

namespace GarreTor.Utilities
{
    public static class FileUtilities
    {
        /// <summary>
        /// Creates the folder that will hold the given file, if it is not there yet.
        /// </summary>
        public static void EnsureDirectoryExists(string filePath)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }
    }
}
