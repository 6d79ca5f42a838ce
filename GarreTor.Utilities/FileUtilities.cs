using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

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

        /// <summary>
        /// Drops the trailing path segments the two paths share (ignoring case and the kind of
        /// separator) and gives the differing roots, e.g. C:\build\src\a.cs and /home/me/src/a.cs
        /// give C:\build and /home/me.
        /// </summary>
        public static global::GarreTor.Interfaces.Tuple<string, string> FindUncommonRootPath(string original, string replacement)
        {
            char[] separators = { '\\', '/' };
            string first = original.TrimEnd(separators);
            string second = replacement.TrimEnd(separators);
            while (true)
            {
                int firstCut = first.LastIndexOfAny(separators);
                int secondCut = second.LastIndexOfAny(separators);
                if (firstCut < 0 || secondCut < 0
                    || !string.Equals(first.Substring(firstCut + 1), second.Substring(secondCut + 1), StringComparison.OrdinalIgnoreCase))
                {
                    return new global::GarreTor.Interfaces.Tuple<string, string>(first, second);
                }
                first = first.Substring(0, firstCut);
                second = second.Substring(0, secondCut);
            }
        }

        /// <summary>
        /// The assembly names of assembly files: their file names without the extension.
        /// </summary>
        public static IEnumerable<string> ConvertStringPathToAssemblyList(List<string> paths)
        {
            return paths.Select(Path.GetFileNameWithoutExtension);
        }
    }
}
