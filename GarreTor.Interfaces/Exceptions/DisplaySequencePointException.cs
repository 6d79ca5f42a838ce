using System;
using global::GarreTor.Interfaces.View;

namespace GarreTor.Interfaces.Exceptions
{
    /// <summary>
    /// A sequence point could not be shown in the source view.
    /// </summary>
    public class DisplaySequencePointException : Exception
    {
        public DisplaySequencePointException(ICoverageViewInstrumentedPoint point, Exception inner)
            : base("Unable to display the sequence point at line " + (point == null ? 0 : point.StartLine) + ".", inner)
        {
        }
    }
}
