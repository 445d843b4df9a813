namespace Yummy.App;

/// <summary>
/// This station's own key/value settings, loaded from and saved to local storage.
/// </summary>
public interface IAppConfig
{
    Task<bool> LoadAsync();
    Task<bool> Save();
    bool Delete(string key);
    string Get(string key);
    bool? GetBoolean(string key);
    int? GetInt32(string key);
    long? GetInt64(string key);
    double? GetDouble(string key);
    decimal? GetDecimal(string key);
    DateTime? GetDateTime(string key);
    DateTimeOffset? GetDateTimeOffset(string key);
    bool Set(string key, object value);
}
