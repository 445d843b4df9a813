namespace Yummy.App;

/// <summary>
/// A known setting: its key, program, default value and kind. IsPrefix marks a setting held as
/// many keys starting with Key (loaded into a Dictionary property). IsPayroll marks pay-rate and
/// payroll settings; IsTelemetry the telemetry switches.
/// </summary>
public class AppSettingInfo
{
    public AppSettingInfo(string key, ApplicationDomain domain, object defaultValue, bool isPayroll = false, bool isPrefix = false, bool isTelemetry = false)
    {
        Key = key;
        Domain = domain;
        DefaultValue = defaultValue;
        IsPayroll = isPayroll;
        IsPrefix = isPrefix;
        IsTelemetry = isTelemetry;
    }

    public string Key { get; }
    public ApplicationDomain Domain { get; }
    public object DefaultValue { get; }
    public bool IsPayroll { get; }
    public bool IsPrefix { get; }
    public bool IsTelemetry { get; }
}
