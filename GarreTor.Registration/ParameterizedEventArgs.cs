using System;

namespace GarreTor.Registration
{
    /// <summary>
    /// Event data that carries one value.
    /// </summary>
    internal class ParameterizedEventArgs<T> : EventArgs
    {
        public T Value { get; private set; }

        public ParameterizedEventArgs(T value)
        {
            Value = value;
        }
    }
}
