using System.Linq;

namespace GalviVan.DataStore;

/// <summary>
/// In-memory store that keeps its things in lists per group key, and finds them by their own key.
/// </summary>
public class BasicGroupedMemStore<T, PK, GPK> : IGroupedMemoryStore<T, PK, GPK>
    where T : class
    where PK : IEquatable<PK>
{
    protected Dictionary<GPK, List<T>> allGroupsOfThings = new();
    protected readonly Func<T, PK> keySelector;
    protected readonly Func<T, GPK> groupKeySelector;

    public BasicGroupedMemStore(Func<T, PK> keySelector, Func<T, GPK> groupKeySelector)
    {
        this.keySelector = keySelector;
        this.groupKeySelector = groupKeySelector;
    }

    public bool Initialized { get; private set; }

    public int Count => allGroupsOfThings.Values.Sum(a => a.Count);

    public T Get(PK key) => allGroupsOfThings.Values.SelectMany(a => a).FirstOrDefault(a => keySelector(a).Equals(key))!;

    public IEnumerable<T> GetAll() => allGroupsOfThings.Values.SelectMany(a => a).ToArray();

    /// <summary>
    /// An unknown group gives an empty list.
    /// </summary>
    public IEnumerable<T> GetGroup(GPK groupKey)
        => allGroupsOfThings.TryGetValue(groupKey, out var group) ? group.ToArray() : [];

    public virtual bool LoadAll(IEnumerable<T> allThings)
    {
        if (allThings is null)
            throw new ArgumentNullException();

        allGroupsOfThings = allThings.GroupBy(groupKeySelector).ToDictionary(a => a.Key, a => a.ToList());
        Initialized = true;
        return true;
    }

    public bool Clear()
    {
        allGroupsOfThings.Clear();
        return true;
    }

    public bool Delete(T thing) => Delete(keySelector(thing));

    public bool Delete(PK thingId)
    {
        foreach (var group in allGroupsOfThings.Values)
        {
            if (group.RemoveAll(a => keySelector(a).Equals(thingId)) > 0)
                return true;
        }
        return false;
    }

    /// <summary>
    /// A thing already held under its key is replaced, and moves group if its group key changed.
    /// </summary>
    public bool AddOrUpdate(T thing)
    {
        Delete(keySelector(thing));
        var groupKey = groupKeySelector(thing);
        if (!allGroupsOfThings.TryGetValue(groupKey, out var group))
            allGroupsOfThings[groupKey] = group = new List<T>();
        group.Add(thing);
        return true;
    }
}
