/*
 * Gives NotEmpty and Empty tests on sequences built on Any; the NotEmpty in
 * GarreTor.Utilities.Extensions forwards to the one in its Linq namespace, so both return the same
 * result.
 */
using System.Collections.Generic;
using System.Linq;

namespace GarreTor.Utilities.Extensions
{
    public static class EnumerableExtensions
    {
        public static bool NotEmpty<T>(this IEnumerable<T> source)
        {
            return Linq.LinqExtensions.NotEmpty(source);
        }
    }
}

namespace GarreTor.Utilities.Extensions.Linq
{
    public static class LinqExtensions
    {
        public static bool NotEmpty<T>(this IEnumerable<T> source)
        {
            return source.Any();
        }

        public static bool Empty<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }
    }
}
