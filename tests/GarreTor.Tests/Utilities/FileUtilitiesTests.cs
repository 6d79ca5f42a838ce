/*
 * Checks that FileUtilities.FindUncommonRootPath strips the trailing segments two paths share and
 * returns each remaining root; with no shared trailing segment, both full paths come back.
 */
using GarreTor.Utilities;
using Xunit;

namespace GarreTor.Tests.Utilities
{
    public class FileUtilitiesTests
    {
        /// <summary>
        /// Sample\Calculator.cs is dropped against sample/Calculator.cs, so the match ignores
        /// letter case and separator style.
        /// </summary>
        [Theory]
        [InlineData(@"C:\src\Sample\Calculator.cs", "/home/me/code/sample/Calculator.cs", @"C:\src", "/home/me/code")]
        [InlineData(@"C:\src\a.cs", @"D:\other\b.cs", @"C:\src\a.cs", @"D:\other\b.cs")]
        public void UncommonRootPathDropsTheSharedTrailingSegments(string original, string replacement, string originalRoot, string replacementRoot)
        {
            var roots = FileUtilities.FindUncommonRootPath(original, replacement);

            Assert.Equal(originalRoot, roots.Value1);
            Assert.Equal(replacementRoot, roots.Value2);
        }
    }
}
