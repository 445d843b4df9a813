namespace Yummy.App;

/// <summary>
/// The server's settings: raw key/values as of a date for some programs, or filled settings objects.
/// </summary>
public interface IAppSettingsQuery
{
    Task<ResultMessage<Dictionary<string, string>>> GetSettings(DateTime asOf, params ApplicationDomain[] domains);
    Task<ResultMessage<FMSAppSettings>> GetFMSSettings();
}
