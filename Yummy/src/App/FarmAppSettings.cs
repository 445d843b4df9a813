/*
 * Bundles the organisation, both user records, the station name, two folders, the current version,
 * the local config, a logger and a settings query for farm-side code to share. Every value is set
 * once in the constructor and exposed read-only; OutputFolder and AppDataFolder have private
 * setters that nothing in the class calls after construction.
 */
using Yummy.Central;
using Yummy.Logging;
using Yummy.Types;

namespace Yummy.App;

public class FarmAppSettings
{
    private readonly Organisation org;
    private readonly OrgUser farmUser;
    private readonly YummyUser yummyUser;
    private readonly string stationName;
    /// <summary>
    /// Public constants are copied into the code of any assembly that reads them, so changing a
    /// value requires rebuilding those callers.
    /// </summary>
    public const int OrgRangeLimit = 10000;
    public const int UserClaimLimit = 100;
    private readonly SemVersion currentVersion;
    private readonly IAppConfig localConfig;
    private readonly ILoggerFacade logger;
    private readonly IAppSettingsQuery appSettingsQuery;

    /// <summary>
    /// No argument is checked, so nulls are stored as given and surface only when a property is
    /// used.
    /// </summary>
    public FarmAppSettings(
        Organisation org,
        YummyUser yummyUser, OrgUser farmUser, string stationName,
        string outputFolder,
        SemVersion currentVersion, IAppConfig localConfig,
        string appDataFolder,
        ILoggerFacade logger, IAppSettingsQuery appSettingsQuery)
    {
        this.org = org;
        this.yummyUser = yummyUser;
        this.farmUser = farmUser;
        this.stationName = stationName;
        OutputFolder = outputFolder;
        this.currentVersion = currentVersion;
        this.localConfig = localConfig;
        AppDataFolder = appDataFolder;
        this.logger = logger;
        this.appSettingsQuery = appSettingsQuery;
    }

    public Organisation Org => org;
    public YummyUser YummyUser => yummyUser;
    public OrgUser FarmUser => farmUser;
    public string StationName => stationName;
    public string OutputFolder { get; private set; }
    public string AppDataFolder { get; private set; }
    public SemVersion CurrentVersion => currentVersion;
    public IAppConfig LocalConfig => localConfig;
    public ILoggerFacade Logger => logger;
    public IAppSettingsQuery AppSettingsQuery => appSettingsQuery;
}
