/*
 * Holds class instances in memory in a dictionary, using a caller-supplied function to derive each
 * item's key. Reads and writes go through one private lock. GetAll returns an array copy, so
 * callers can iterate without holding the lock. LoadAll replaces the whole dictionary and is the
 * only call that sets Initialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Packing;

namespace GalviVan.DataStore
{
    public class BasicMemStore<T, PK> : IMemoryStore<T, PK>
        where T : class
        where PK : IEquatable<PK>
    {
        protected Dictionary<PK, T> allThings;
        protected readonly Func<T, PK> keySelector;

        private object lockObj = new object();

        public BasicMemStore(Func<T, PK> keySelector)
        {
            allThings = new Dictionary<PK, T>();
            this.keySelector = keySelector;
        }

        public T? Get(PK key)
        {
            lock (lockObj)
            {
                // A missing key yields null rather than an exception.
                if (allThings.TryGetValue(key, out var thing))
                    return thing;
            }

            return null;
        }

        public IEnumerable<T> GetAll()
        {
            // ToArray snapshots the values inside the lock, so later adds or deletes don't affect
            // what the caller is iterating.
            lock (lockObj)
                return allThings.Values.ToArray();
        }

        public bool LoadAll(IEnumerable<T> newThings)
        {
            if (newThings == null)
                throw new ArgumentNullException();

            lock (lockObj)
            {
                // A fresh dictionary, presized to the input count, replaces the old one instead of
                // clearing it. newThings is enumerated twice: once by Count() and once by the
                // loop.
                allThings = new Dictionary<PK, T>(newThings.Count());

                foreach (T thing in newThings)
                {
                    // Add throws ArgumentException when two items map to the same key, so such
                    // input ends the load before Initialized is set.
                    allThings.Add(keySelector.Invoke(thing), thing);
                }

                Initialized = true;

            }
            return true;
        }

        public bool Clear()
        {
            lock (lockObj)
                allThings.Clear();

            return true;
        }

        public bool Delete(T thing)
        {
            PK key = keySelector.Invoke(thing);

            lock (lockObj)
                return allThings.Remove(key);
        }

        public bool Delete(PK thingId)
        {
            lock (lockObj)
                return allThings.Remove(thingId);
        }

        public bool AddOrUpdate(T thing)
        {
            var key = keySelector.Invoke(thing);

            lock (lockObj)
            {
                // When the key already exists, the stored instance is replaced as a whole, not
                // merged.
                if (allThings.ContainsKey(key))
                {
                    allThings[key] = thing;
                }
                else
                {
                    allThings.Add(key, thing);
                }
            }

            return true;
        }

        public int Count => allThings.Count;

        public bool Initialized { get; private set; } = false;
    }
}
