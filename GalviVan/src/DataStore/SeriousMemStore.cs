/*
 * Keeps a flat list of things in memory for a sliding time window. Each thing is found by its key,
 * and lists can be filtered by a timestamp and, optionally, an employee number, all read through
 * selector functions. The base members take lockObj around reads and writes of allthings, and
 * reads return new arrays or lists that callers can enumerate after the lock is released. LoadAll
 * swaps in a whole new list and marks the store initialized, Clear empties it and resets that
 * flag, and ClearOld drops things stamped before the window start.
 */
namespace GalviVan.DataStore;
using System.Linq;
using Yummy.Types;
using System.Collections.Generic;

public abstract class SeriousMemStore<T, PK> : ISeriousMemoryStore<T, PK> where T : class where PK : IEquatable<PK>
{
    /// <summary>
    /// Not readonly, because LoadAll replaces it; subclasses reach it directly.
    /// </summary>
    protected List<T> allthings;

    protected readonly Func<T, PK> keySelector;
    protected readonly Func<T, DateTimeOffset> timeSelector;

    /// <summary>
    /// Optional; when it is null, GetSince and GetPeriod ignore the employee argument.
    /// </summary>
    protected readonly Func<T, int>? employeeSelector;


    protected readonly TimeSpan keepWindow;

    public int Count => allthings.Count;
    public bool Initialized { get; private set; }
    /// <summary>
    /// Recomputed from the current clock on each read; with a 30-day window it is always 30 days
    /// before now.
    /// </summary>
    public DateTimeOffset WindowStart => DateTimeOffset.Now.Add(-keepWindow);

    protected readonly object lockObj = new();

    public SeriousMemStore(Func<T, PK> keySelector, Func<T, DateTimeOffset> timeSelector,
       TimeSpan keepWindow, Func<T, int>? employeeSelector = null)
    {
        allthings = new List<T>();
        this.keySelector = keySelector;
        this.timeSelector = timeSelector;
        this.keepWindow = keepWindow;
        this.employeeSelector = employeeSelector;
    }

    public T Get(PK key)
    {
        lock (lockObj)
            return allthings.FirstOrDefault(a => keySelector(a).Equals(key))!;
    }
    public IEnumerable<T> GetAll()
    {
        lock (lockObj)
            return allthings.ToArray();
    }
    public bool LoadAll(IEnumerable<T> newThings)
    {
        if (newThings is null)
            throw new ArgumentNullException();

        lock (lockObj)
        {
            // The input is copied into a new list, so later changes to the caller's collection
            // don't reach the store.
            allthings = new(newThings);
            Initialized = true;
        }

        return true;
    }

    public bool AddOrUpdate(T thing)
    {
        T? existingThing = default;
        lock (lockObj)
        {
            existingThing = allthings.FirstOrDefault(a => keySelector(a).Equals(keySelector(thing)));

            if (existingThing is not null)
            {
                // Removing and inserting at the same index keeps the thing's place in list order.
                var location = allthings.IndexOf(existingThing);
                allthings.RemoveAt(location);

                allthings.Insert(location, thing);
            }
            else
                allthings.Add(thing);
        }

        return true;
    }

    public void Merge(IEnumerable<T> incoming)
    {
        lock (lockObj)
        {
            // Each held thing whose key matches any incoming key is removed, and then all incoming
            // things are appended. Replaced things therefore move to the end, duplicate keys
            // inside incoming are all kept, and incoming is enumerated many times.
            allthings.RemoveAll(a => incoming.Any(b => keySelector(a).Equals(keySelector(b))));
            allthings.AddRange(incoming);
        }
    }


    public bool Clear()
    {
        lock (lockObj)
            allthings.Clear();
        // With this flag false, a query layer reloads the store on its next read.
        Initialized = false;
        return true;
    }

    public virtual bool ClearOld()
    {
        lock (lockObj)
            allthings.RemoveAll(a => timeSelector(a) < WindowStart);
        return true;
    }

    public bool Delete(PK key)
    {
        lock (lockObj)
        {
            var existingThing = allthings.FirstOrDefault(a => keySelector(a).Equals(key));

            if (existingThing != null)
                return allthings.Remove(existingThing);
            else
                return false;
        }
    }


    public bool Delete(T thing)
    {
        var key = keySelector(thing);
        return Delete(key);
    }

    public virtual IEnumerable<T> GetSince(DateTimeOffset since, int? employeeId = null)
    {
        lock (lockObj)
        {
            // Employee filtering applies only when both a selector and an id are present;
            // otherwise every item from since onward is returned.
            if (employeeSelector is not null && employeeId is not null)
                return allthings.Where(a => timeSelector(a) >= since && employeeId == employeeSelector(a)).ToList();

            return allthings.Where(a => timeSelector(a) >= since).ToList();
        }
    }

    public virtual IEnumerable<T> GetPeriod(DateTimeOffset start, DateTimeOffset end, int? employeeId = null)
    {
        lock (lockObj)
        {
            // The range is half-open: start is included and end is excluded.
            if (employeeSelector is not null && employeeId is not null)
                return allthings.Where(a => timeSelector(a) >= start && timeSelector(a) < end && employeeId == employeeSelector(a)).ToList();

            return allthings.Where(a => timeSelector(a) >= start && timeSelector(a) < end).ToList();
        }
    }
}
