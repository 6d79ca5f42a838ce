/*
 * Steps an UnvisitedNodeIterator through the unvisited sequence points under the Sample.Core
 * namespace node, and records each position as class.method:line, or none. The first test checks
 * line and class moves in tree order. It also checks that stepping past either end leaves no
 * current point, and that moving back resumes from the end it left. The second test checks that
 * SeekToNode on a method sets the position, that seeking to the class that already holds it keeps
 * it, and that later moves continue from there.
 */
using System.Linq;
using GarreTor.Explorer.Utilities;
using GarreTor.Interfaces.View;
using Xunit;

namespace GarreTor.Tests.Explorer
{
    public class UnvisitedNodeIteratorTests
    {
        /// <summary>
        /// The Sample.Core namespace node of the sample, as the tree shows it: Calculator holds
        /// Cache (all visited), the Total property (get_Total unvisited at 21) and Divide
        /// (unvisited at 16), in that order.
        /// </summary>
        private static UnvisitedNodeIterator SampleCore()
        {
            var view = TestFiles.SampleView();
            // The head node's single child is the module, and its namespace node is picked by the
            // Core ending.
            var ns = view.HeadNode.Children.Single().Children.Single(n => n.DisplayName.EndsWith("Core"));
            return new UnvisitedNodeIterator(ns);
        }

        private static string Where(UnvisitedNodeIterator it)
        {
            // StartLine comes from the point's Item cast to the instrumented-point interface; the
            // tests compare only the part after the colon.
            return it.CurrentSeqPt == null ? "none"
                : it.CurrentClass.DisplayName + "." + it.CurrentMethod.DisplayName + ":" + ((ICoverageViewInstrumentedPoint)it.CurrentSeqPt.Item).StartLine;
        }

        [Fact]
        public void LinesAndClassesStepThroughTheUnvisitedPointsInTreeOrderAndStopPastEitherEnd()
        {
            var it = SampleCore();
            it.MoveNextLine();
            string first = Where(it);
            it.MoveNextLine();
            string second = Where(it);
            it.MoveNextLine();
            string past = Where(it);
            it.MovePrevLine();
            string back = Where(it);
            it.MovePrevClass();
            string beforeStart = Where(it);
            it.MoveNextClass();
            string firstClass = Where(it);
            it.MoveNextClass();

            // Going forward: 21, then 16, then none. Moving back gives 16 again. A class step back
            // from Calculator gives none. A class step forward starts at 21, and the next class
            // step gives none.
            Assert.Equal(new[] { "21", "16", "none", "16", "none", "21", "none" },
                         new[] { first, second, past, back, beforeStart, firstClass, Where(it) }.Select(w => w.Split(':').Last()));
            Assert.StartsWith("Calculator.", first);
        }

        [Fact]
        public void ANodeSelectedInTheTreeBecomesThePlaceTheNextStepStartsFrom()
        {
            var it = SampleCore();
            it.MoveNextLine();
            var divide = it.CurrentClass.Children.Single(n => n.DisplayName == "Divide");
            it.SeekToNode(divide);
            string sought = Where(it);
            it.SeekToNode(it.CurrentClass);
            string kept = Where(it);
            it.MovePrevLine();

            Assert.Equal(new[] { "16", "16", "21" }, new[] { sought, kept, Where(it) }.Select(w => w.Split(':').Last()));
        }
    }
}
