using System.Collections.Generic;
using System.Linq;

namespace GarreTor.Framework
{
    public static class FrameworkExtensions
    {
        /// <summary>
        /// Each item once, in the order of its comparer (documents: by url).
        /// </summary>
        public static IEnumerable<T> DistinctAndSorted<T>(this IEnumerable<T> source)
        {
            return source.Distinct().OrderBy(item => item);
        }
    }
}
