/*
 * Implements ICacheStore in memory with one ConcurrentDictionary per instance, storing values as
 * objects under "prefix:key". Values are kept by reference and never serialized, so reads return
 * the stored object itself. A type mismatch on read yields default or an empty list rather than an
 * error. Bulk reads and clears select entries by the prefix and lock the dictionary while
 * scanning.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Serialisation;

namespace Yummy.App
{
    public class MemoryCacheStore : ICacheStore
    {

        readonly ConcurrentDictionary<string, object> data;
        readonly string keyPrefix;
        public MemoryCacheStore(string keyPrefix)
        {
            this.keyPrefix = keyPrefix;
            this.data = new ConcurrentDictionary<string, object>();
        }
        /// <summary>
        /// With prefix "crop" and id "7" this gives "crop:7"; getKey("") gives "crop:", which the
        /// bulk methods use as their match prefix.
        /// </summary>
        private string getKey(string id)
        {
            return keyPrefix + ":" + id;
        }

       

        public Task<bool> Exists(string key)
        {
            return Task.FromResult(data.ContainsKey(getKey(key)));
        }
        public Task<(bool KeysFound, IEnumerable<string> Missing)> Exists(IEnumerable<string> keys)
        {
            var missing = new List<string>();
            foreach (var key in keys)
            {
                if (!data.ContainsKey(getKey(key)))
                {
                    missing.Add(key);
                }
            }
            return Task.FromResult((missing.Count == 0, missing.AsEnumerable()));
        }
        public Task<T?> GetAsync<T>(string id)
        {
            // The value is returned only when it is a T; a stored value of another type reads as
            // default(T), the same as a missing key.
            if (data.TryGetValue(getKey(id), out var stored) && stored is T typed)
            {
                var returned_value = typed;
                return Task.FromResult<T?>(returned_value);
            }

            return Task.FromResult<T?>(default(T));
        }

        public Task<IEnumerable<T>> GetManyAsync<T>(string key)
        {
            var k = getKey(key);
            // Returns the stored collection object itself, so a caller changing a stored List<T>
            // changes the cached entry too.
            if (data.TryGetValue(k, out var stored) && stored is IEnumerable<T> typed)
            {
                return Task.FromResult(typed);
            }

            return Task.FromResult(new List<T>().AsEnumerable());
        }

        public Task<IEnumerable<T>> GetAllAsync<T>()
        {
            var prefix = getKey("");
            var v = new List<T>();
            lock (data)
            {
                foreach (var kv in data)
                {
                    if (kv.Key.StartsWith(prefix))
                    {
                        // Values that are not a T are skipped, so a list stored by SetManyAsync is
                        // returned only when T is that list type.
                        if (kv.Value is T typed)
                        {
                            v.Add(typed);
                        }
                    }
                }

            }
            return Task.FromResult(v.AsEnumerable());
        }

        public Task SetAsync<T>(string id, T value)
        {
            data[getKey(id)] = value;
            return Task.CompletedTask;
        }

        public Task SetManyAsync<T>(string id, IEnumerable<T> value)
        {
            data[getKey(id)] = value;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The type parameter is unused; removing a key that is not present does nothing.
        /// </summary>
        public Task ClearAsync<T>(string id)
        {
            data.TryRemove(getKey(id), out var _);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Keys are collected first and removed afterwards; every entry under the prefix is removed
        /// whatever its type, since T is not checked.
        /// </summary>
        public Task ClearAsync<T>()
        {
            var prefix = getKey("");
            var toremove = new List<string>();
            lock (data)
            {
                foreach (var kv in data.Keys)
                {
                    if (kv.StartsWith(prefix))
                    {
                        toremove.Add(kv);
                    }
                }

                foreach (var kv in toremove)
                {
                    data.TryRemove(kv, out object? val);
                }
            }
            return Task.CompletedTask;
        }

        public Task ClearAllAsync()
        {
            // Removes every entry in this instance's dictionary without looking at the prefix.
            data.Clear();
            return Task.CompletedTask;
        }
    }
}
