using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarreTor.Explorer.Framework.Configuration;

namespace GarreTor.Explorer.Framework.Utilities
{
    public static class ProjectFileUtilities
    {
        public static List<string> CreateRootedPath(string[] paths, GarreTor3RunSettings settings)
        {
            return paths.Select(p => CreateRootedPath(p, settings)).ToList();
        }

        /// <summary>
        /// A relative path (a run's coverage or trend file) is taken from the run's working folder;
        /// without one, from the current folder.
        /// </summary>
        public static string CreateRootedPath(string path, GarreTor3RunSettings settings)
        {
            if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path) || string.IsNullOrEmpty(settings.WorkingDirectory))
            {
                return string.IsNullOrEmpty(path) ? path : Path.GetFullPath(path);
            }
            return Path.GetFullPath(Path.Combine(settings.WorkingDirectory, path));
        }
    }
}
