namespace GalviVan.DataStore;

/// <summary>
/// Memory store for looking things up by their key; the same store as BasicMemStore.
/// </summary>
public class BasicLookupMemStore<T, PK> : BasicMemStore<T, PK>
    where T : class
    where PK : IEquatable<PK>
{
    public BasicLookupMemStore(Func<T, PK> keySelector) : base(keySelector)
    {
    }
}
