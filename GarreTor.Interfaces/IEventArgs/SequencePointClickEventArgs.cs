/*
 * Carries the clicked sequence point to click handlers exactly as the constructor received it.
 */
using System;
using global::GarreTor.Interfaces.View;

namespace GarreTor.Interfaces.IEventArgs
{
    /// <summary>
    /// A sequence point's marker was clicked.
    /// </summary>
    public class SequencePointClickEventArgs : EventArgs
    {
        public SequencePointClickEventArgs(ICoverageViewInstrumentedPoint sequencePoint)
        {
            SequencePoint = sequencePoint;
        }

        /// <summary>
        /// Only the constructor sets this, and a null point is stored unchecked.
        /// </summary>
        public ICoverageViewInstrumentedPoint SequencePoint { get; private set; }
    }
}
