namespace Yummy.App;

/// <summary>
/// This station's own key/value settings, loaded from and saved to local storage.
/// </summary>
public interface IAppConfig
{
    Task<bool> Save();
    bool Delete(string key);
    string Get(string key);
    bool? GetBoolean(string key);
    int? GetInt32(string key);
    double? GetDouble(string key);
    DateTime? GetDateTime(string key);
    DateTimeOffset? GetDateTimeOffset(string key);
    bool Set(string key, object value);
}
