using System.Collections;
using System.Collections.Generic;

namespace MusicCastScheduler
{
    /// <summary>
    /// List whose every access takes one lock. Enumeration walks a copy, so the list may change
    /// while a caller is still enumerating.
    /// </summary>
    public class ThreadSafeListWithLock<T> : IEnumerable<T>
    {
        private readonly List<T> _list = new List<T>();

        public int Count
        {
            get
            {
                lock (_list)
                {
                    return _list.Count;
                }
            }
        }

        public void Add(T item)
        {
            lock (_list)
            {
                _list.Add(item);
            }
        }

        public void Clear()
        {
            lock (_list)
            {
                _list.Clear();
            }
        }

        public List<T> Clone()
        {
            lock (_list)
            {
                return new List<T>(_list);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Clone().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
