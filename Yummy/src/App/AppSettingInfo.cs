namespace Yummy.App;

/// <summary>
/// A known setting: its key, program, default value and kind. IsPrefix marks a setting held as
/// many keys starting with Key (loaded into a Dictionary property). The program and the payroll
/// and telemetry marks are not read here.
/// </summary>
public class AppSettingInfo
{
    public AppSettingInfo(string key, ApplicationDomain domain, object defaultValue, bool isPayroll = false, bool isPrefix = false, bool isTelemetry = false)
    {
        Key = key;
        DefaultValue = defaultValue;
        IsPrefix = isPrefix;
    }

    public string Key { get; }
    public object DefaultValue { get; }
    public bool IsPrefix { get; }
}
