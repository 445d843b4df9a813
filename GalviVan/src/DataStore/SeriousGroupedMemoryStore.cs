/*
 * Adds a filter and a keep window to the grouped in-memory store, and leaves the time-range
 * queries GetSince and GetPeriod to subclasses. Things enter through AddOrUpdate, Merge or
 * LoadAll, and each must pass dataFilter first. AddOrUpdate looks only in the group that the
 * thing's group key names: it replaces a match by key in place, appends otherwise, and creates the
 * group on first use. WindowStart is worked out from the clock, so each read gives a later
 * instant.
 */
namespace GalviVan.DataStore;

using System.Linq;
using Yummy.Types;
using System.Collections.Generic;

public abstract class SeriousGroupedMemoryStore<T, PK, GPK> : BasicGroupedMemStore<T, PK, GPK>, ISeriousMemoryStore<T, PK>
where T : class
where PK : IEquatable<PK>
{
    private readonly Func<T, bool> dataFilter;
    private readonly TimeSpan keepWindow;


    public abstract IEnumerable<T> GetSince(DateTimeOffset since, int? employeeId = null);
    public abstract IEnumerable<T> GetPeriod(DateTimeOffset start, DateTimeOffset end, int? employeeId = null);

    /// <summary>
    /// With a keep window of 7 days, reading this at noon gives noon seven days earlier.
    /// </summary>
    public DateTimeOffset WindowStart => DateTimeOffset.Now.Add(-keepWindow);

    public SeriousGroupedMemoryStore(Func<T, PK> keySelector, Func<T, GPK> groupKeySelector,
         Func<T, bool> dataFilter, TimeSpan keepWindow) : base(keySelector, groupKeySelector)
    {
        this.dataFilter = dataFilter;
        this.keepWindow = keepWindow;
    }

    public void AddOrUpdate(T thing)
    {
        // A thing the filter rejects is dropped without error, and the store stays unchanged.
        var ok = dataFilter(thing);

        if (!ok)
            return;

        List<T>? existingGroup;
        allGroupsOfThings.TryGetValue(groupKeySelector(thing), out existingGroup);

        if (existingGroup == null)
        {
            // A first thing for a new group key starts a one-item list, so no key search is
            // needed.
            allGroupsOfThings[groupKeySelector(thing)] = new List<T> { thing };
            return;
        }

        // Keys are compared with PK's Equals, and only the first match in the group is replaced.
        var existingIndex = existingGroup.FindIndex(a => keySelector(a).Equals(keySelector(thing)));
        if (existingIndex >= 0)
            existingGroup[existingIndex] = thing;
        else
            existingGroup.Add(thing);
    }


    public bool Delete(PK key)
    {
        foreach (var group in allGroupsOfThings.Values)
        {
            var existingThing = group.FirstOrDefault(a => keySelector(a).Equals(key));
            if (existingThing is not null)
            {
                // The loop stops at the first group that holds the key and removes one thing; a
                // thing with the same key in a later group stays.
                return group.Remove(existingThing);
            }
        }

        return false;
    }

    public void Merge(IEnumerable<T> incoming)
    {
        foreach (var thing in incoming)
        {
            var ok = dataFilter(thing);
            if (ok)
                AddOrUpdate(thing);
        }
    }

    public override bool LoadAll(IEnumerable<T> allThings)
    {
        // Where is lazy, so the filter runs while the base LoadAll builds its groups.
        var filteredThings = allThings.Where(dataFilter);
        return base.LoadAll(filteredThings);
    }
}
