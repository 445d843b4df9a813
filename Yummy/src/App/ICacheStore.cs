namespace Yummy.App;

/// <summary>
/// A key/value store for cached records: single values or lists under a key.
/// </summary>
public interface ICacheStore
{
    Task<(bool KeysFound, IEnumerable<string> Missing)> Exists(IEnumerable<string> keys);
    Task ClearAsync<T>(string key);
    Task<T> GetAsync<T>(string key);
    Task<IEnumerable<T>> GetManyAsync<T>(string key);
    Task SetAsync<T>(string key, T value);
    Task SetManyAsync<T>(string key, IEnumerable<T> list);
}
