using System.Collections.Generic;

namespace GarreTor.Utilities
{
    /// <summary>
    /// A linked list that keeps only its newest items: adding beyond the size drops the oldest.
    /// </summary>
    public class FixedSizeLinkedList<T> : LinkedList<T>
    {
        private readonly int _maxSize;

        public FixedSizeLinkedList() : this(20)
        {
        }

        public FixedSizeLinkedList(int maxSize)
        {
            _maxSize = maxSize;
        }

        public void Add(T item)
        {
            AddLast(item);
            while (Count > _maxSize)
            {
                RemoveFirst();
            }
        }
    }
}
