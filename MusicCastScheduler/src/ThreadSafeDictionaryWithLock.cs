/*
 * Wraps a private Dictionary and locks on it for each indexer read, Add and ContainsKey.
 * Enumeration copies the pairs into a List under the lock and returns that list's enumerator. A
 * foreach therefore walks a snapshot, and Adds made during it do not disturb it.
 */
using System.Collections;
using System.Collections.Generic;

namespace MusicCastScheduler
{
    /// <summary>
    /// Dictionary whose every access takes one lock; Add and IEnumerable make it usable with a
    /// collection initializer.
    /// </summary>
    public class ThreadSafeDictionaryWithLock<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

        /// <summary>
        /// Read-only indexer, so entries come in only through Add; a missing key throws
        /// KeyNotFoundException.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                lock (_dictionary)
                {
                    return _dictionary[key];
                }
            }
        }

        public void Add(TKey key, TValue value)
        {
            lock (_dictionary)
            {
                // A duplicate key throws ArgumentException, as Dictionary.Add does.
                _dictionary.Add(key, value);
            }
        }

        public bool ContainsKey(TKey key)
        {
            lock (_dictionary)
            {
                return _dictionary.ContainsKey(key);
            }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            lock (_dictionary)
            {
                // With three entries, all three are copied before iteration starts, and the lock
                // is released on return.
                return new List<KeyValuePair<TKey, TValue>>(_dictionary).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
