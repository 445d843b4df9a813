/*
 * Keeps the whole list of T in an ICacheStore under one key; clearing, reading and merging each
 * pass straight to the store with that key.
 */
namespace Yummy.App.Cache;

public class BasicDbCache<T> : IBasicCache<T>
{
    private readonly string entityKey;
    private readonly ICacheStore store;

    public BasicDbCache(ICacheStore store, string keyPrefix = "")
    {
        // The key is the prefix, then the lower-cased type name, then "-list": prefix "a-" with T
        // of Block gives "a-block-list".
        var tName = typeof(T).Name.ToLower();
        entityKey = keyPrefix + tName + "-list";
        this.store = store;
    }

    /// <inheritdoc/>
    public async Task ClearAllAsync()
    {
        await store.ClearAsync<T>(entityKey);
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<T>> GetAllAsync()
    {
        return await store.GetManyAsync<T>(entityKey);
    }

    /// <inheritdoc/>
    public async Task MergeAsync(IEnumerable<T> records)
    {
        await store.SetManyAsync(entityKey, records);
    }
}
