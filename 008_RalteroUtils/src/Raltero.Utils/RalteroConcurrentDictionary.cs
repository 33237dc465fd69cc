/*
 * Wraps a Dictionary in a ReaderWriterLockSlim, so reads can run in parallel while each write runs
 * alone. Every member holds the lock for its whole operation. Keys returns the keys of a copy, so
 * callers can enumerate them after the lock is released. The callbacks in ExecuteOnKeys and
 * ReturnMatchedKeyOrNull run under the read lock, and because recursion is disallowed they can't
 * call back into this dictionary without a LockRecursionException.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Raltero.Utils
{
    public class RalteroConcurrentDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> m_dictionary;
        /// <summary>
        /// NoRecursion makes a thread that re-enters the lock throw instead of deadlocking
        /// silently.
        /// </summary>
        private readonly ReaderWriterLockSlim m_lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        
        public RalteroConcurrentDictionary()
        {
            m_dictionary = new Dictionary<TKey, TValue>();
        }
        
        public TValue this[TKey key]
        {
            set
            {
                m_lock.EnterWriteLock();
                try
                {
                    // Adds the key or replaces its value; unlike Add, this never throws on a
                    // duplicate key.
                    m_dictionary[key] = value;
                }
                finally
                {
                    m_lock.ExitWriteLock();
                }
            }
        }

        public Dictionary<TKey, TValue>.KeyCollection Keys
        {
            get
            {
                m_lock.EnterReadLock();
                try
                {
                    // Returns the keys of a snapshot, so later writes don't change what the caller
                    // sees or break its enumeration.
                    return new Dictionary<TKey, TValue>(m_dictionary).Keys;
                }
                finally
                {
                    m_lock.ExitReadLock();
                }
            }
        }

        public void Add(TKey key, TValue value)
        {
            m_lock.EnterWriteLock();
            try
            {
                // Throws ArgumentException when the key is already present.
                m_dictionary.Add(key, value);
            }
            finally
            {
                m_lock.ExitWriteLock();
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            m_lock.EnterReadLock();
            try
            {
                return m_dictionary.TryGetValue(key, out value);
            }
            finally
            {
                m_lock.ExitReadLock();
            }
        }
        
        public bool Remove(TKey key)
        {
            m_lock.EnterWriteLock();
            try
            {
                return m_dictionary.Remove(key);
            }
            finally
            {
                m_lock.ExitWriteLock();
            }
        }
        
        public bool ContainsKey(TKey key)
        {
            m_lock.EnterReadLock();
            try
            {
                return m_dictionary.ContainsKey(key);
            }
            finally
            {
                m_lock.ExitReadLock();
            }
        }

        public void ExecuteOnKeys(Action<TKey> function)
        {
            m_lock.EnterReadLock();
            try
            {
                foreach (TKey internalKeys in m_dictionary.Keys)
                {
                    function(internalKeys);
                }
            }
            finally
            {
                m_lock.ExitReadLock();
            }
        }
        
        /// <summary>
        /// Returns the first key the predicate accepts, in the dictionary's enumeration order,
        /// boxed as object; value-type keys come back boxed. If no key matches, it returns null.
        /// </summary>
        public object ReturnMatchedKeyOrNull(Func<TKey, bool> function)
        {
            m_lock.EnterReadLock();
            try
            {
                foreach (TKey internalKeys in m_dictionary.Keys)
                {
                    if (function(internalKeys))
                    {
                        return internalKeys;
                    }
                }

                return null;
            }
            finally
            {
                m_lock.ExitReadLock();
            }
        }
    }
}
