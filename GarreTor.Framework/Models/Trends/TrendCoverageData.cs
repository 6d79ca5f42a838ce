using System;
using System.Collections.Generic;
using System.IO;

namespace GarreTor.Framework.Models.Trends
{
    /// <summary>
    /// The builds of a trend file, in the order they were recorded.
    /// </summary>
    public abstract class TrendCoverageData : IDisposable
    {
        public static bool TRACE_TRENDS = false;

        protected TrendCoverageData()
        {
            Builds = new List<TrendBuild>();
        }

        public List<TrendBuild> Builds { get; private set; }

        /// <summary>
        /// Opens a trend file by its content: a database or the older XML layout. A path with no
        /// file gives a new, empty database there.
        /// </summary>
        public static TrendCoverageData Load(string path)
        {
            if (!File.Exists(path) || TrendCoverageDataSqLite.IsValidFile(path))
            {
                return new TrendCoverageDataSqLite(path);
            }
            return TrendCoverageDataXmlByModule.Load(path);
        }

        public virtual void Dispose()
        {
        }
    }
}
