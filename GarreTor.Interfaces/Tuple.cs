namespace GarreTor.Interfaces
{
    /// <summary>
    /// An immutable pair of values.
    /// </summary>
    public class Tuple<T1, T2>
    {
        public Tuple(T1 value1, T2 value2)
        {
            Value1 = value1;
            Value2 = value2;
        }

        public T1 Value1 { get; private set; }
        public T2 Value2 { get; private set; }
    }
}
