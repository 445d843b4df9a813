namespace Yummy.App;

/// <summary>
/// Options that are read from and written to the station's local config.
/// </summary>
public interface ISettingsVM
{
    Task LoadConfig(IAppConfig config);
    Task SaveConfig(IAppConfig config);
}
