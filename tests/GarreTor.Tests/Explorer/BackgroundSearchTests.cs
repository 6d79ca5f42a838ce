/*
 * Runs BackgroundSearch over the sample view and turns its two callbacks into one awaited task:
 * results complete it, and an error message fails it. The rows show that matching ignores case and
 * finds partial names (ADD finds both Add and AddsNumbers). They also show that the excluded
 * method Generated is found only when showExcluded is set.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GarreTor.Explorer.Utilities;
using Xunit;

namespace GarreTor.Tests.Explorer
{
    public class BackgroundSearchTests
    {
        /// <summary>
        /// The sample's method Generated is excluded.
        /// </summary>
        [Theory]
        [InlineData("ADD", false, "Add AddsNumbers")]
        [InlineData("generated", false, "")]
        [InlineData("generated", true, "Generated")]
        public async Task SearchFindsElementsByName(string term, bool showExcluded, string expected)
        {
            var view = TestFiles.SampleView();
            var done = new TaskCompletionSource<BackgroundSearch>();
            BackgroundSearch.Search(view, term, showExcluded, done.SetResult, message => done.SetException(new Exception(message)));

            var search = await done.Task;
            Assert.Equal(expected, string.Join(" ", search.Results.Select(e => e.DisplayName).OrderBy(n => n)));
        }
    }
}
