namespace Yummy.Types;

/// <summary>
/// Which program a setting or secret belongs to. The numbers are sent to the server
/// (app/settings/{date}/{domains}, secrets/{domain}).
/// </summary>
public enum ApplicationDomain
{
    Global = 1,
    Client = 2,
    FieldApp = 3,
    FMS = 4,
    Server = 5,
}
