using System.Collections.Generic;

namespace Raltero.Utils.Collections
{
    /// <summary>
    /// A first-in first-out list that several threads may add to and take from.
    /// </summary>
    public class ThreadSafeList<T>
    {
        private readonly LinkedList<T> items = new LinkedList<T>();

        public int Count
        {
            get { lock (items) { return items.Count; } }
        }

        public void Add(T item)
        {
            lock (items)
            {
                items.AddLast(item);
            }
        }

        /// <summary>
        /// Removes and returns the first item, or the default value when the list is empty.
        /// </summary>
        public T GetNext()
        {
            lock (items)
            {
                if (items.Count == 0)
                {
                    return default(T);
                }

                T item = items.First.Value;
                items.RemoveFirst();
                return item;
            }
        }
    }
}
