namespace GalviVan.DataStore;

/// <summary>
/// Memory store for looking things up by their key, into which incoming things can be merged.
/// </summary>
public class BasicLookupMemStore<T, PK> : BasicMemStore<T, PK>, IMergeableMemoryStore<T, PK>
    where T : class
    where PK : IEquatable<PK>
{
    public BasicLookupMemStore(Func<T, PK> keySelector) : base(keySelector)
    {
    }

    /// <summary>
    /// Each incoming thing replaces the one held under its key, or is added.
    /// </summary>
    public void Merge(IEnumerable<T> incoming)
    {
        foreach (var thing in incoming)
            AddOrUpdate(thing);
    }
}
