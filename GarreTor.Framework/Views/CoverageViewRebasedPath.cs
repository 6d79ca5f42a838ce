using System;
using System.Collections.Generic;
using System.Linq;

namespace GarreTor.Framework.Views
{
    /// <summary>
    /// Something that keeps a list of source path prefixes and where they now live.
    /// </summary>
    public interface ISupportsRebasedPaths
    {
        IEnumerable<CoverageViewRebasedPath> RebasedPaths { get; }
        void AddRebasedPath(string sourcePath, string rebasedPath);
        void RemoveRebasedPath(string sourcePath, string rebasedPath);
    }

    /// <summary>
    /// Source files under <see cref="SourcePath"/> are looked for under <see cref="RebasedPath"/>.
    /// </summary>
    public class CoverageViewRebasedPath
    {
        public string SourcePath { get; set; }
        public string RebasedPath { get; set; }

        /// <summary>
        /// Gives the source path (ignoring case) that rebased path in the list, or adds one; false
        /// when the path is mapped to itself, which rebases nothing and is not kept.
        /// </summary>
        public static bool Replace(ICollection<CoverageViewRebasedPath> paths, string original, string replacement)
        {
            if (string.Equals(original, replacement, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            var path = paths.FirstOrDefault(p => string.Equals(p.SourcePath, original, StringComparison.OrdinalIgnoreCase));
            if (path == null)
            {
                paths.Add(new CoverageViewRebasedPath { SourcePath = original, RebasedPath = replacement });
            }
            else
            {
                path.RebasedPath = replacement;
            }
            return true;
        }
    }

    /// <summary>
    /// Two rebased paths with the same source path (ignoring case) cannot both be inserted.
    /// </summary>
    public class RebasedPathEqualForInsertion : IEqualityComparer<CoverageViewRebasedPath>
    {
        public bool Equals(CoverageViewRebasedPath x, CoverageViewRebasedPath y)
        {
            return string.Equals(x.SourcePath, y.SourcePath, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(CoverageViewRebasedPath obj)
        {
            return (obj.SourcePath ?? string.Empty).ToUpperInvariant().GetHashCode();
        }
    }
}
