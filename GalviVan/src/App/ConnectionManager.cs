/*
 * Works out which set of service connections the app should use for an organisation, falling back
 * from live, to cached, to hard-wired values. Construction builds a discovery client on the
 * hard-wired set and loads any cached set from local config. EnsureValidConnections then fetches
 * the current set through that client and saves it as the new cache. When the set differs from the
 * cache, it runs each registered update function in order, stops at the first failure and signals
 * ApiChanged. Static helpers read and write the cache as a Protobuf-serialised dictionary under a
 * key built from the org code.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Yummy.App;
using Yummy.Central;
using GalviVan.Central;
using Yummy.Logging;
using Yummy.Serialisation;
using Yummy.Types;

namespace GalviVan.App;

public class ConnectionManager
{
    private Connections hardConnections;
    private readonly UserTokenService tokenService;
    private readonly UserTokenService hardTokenService;
    private Connections savedConnections;
    private Connections liveConnections;
    private YummyWebApiClient connectApi;

    public ConnectionManager(string orgCode, IAppConfig localConfig, ILoggerFacade logger, IMessageStream messageStream)
    {
        this.orgCode = orgCode ?? throw new ArgumentNullException();
        // The user token service takes its token URI from the cached connections when a cache
        // exists, otherwise from the hard-wired set.
        tokenService = new UserTokenService(localConfig, new Uri(GetSavedOrHardConnections(localConfig, orgCode, logger).ApiToken), logger);
        this.localConfig = localConfig ?? throw new ArgumentNullException();
        this.logger = logger ?? throw new ArgumentNullException();
        this.messageStream = messageStream ?? throw new ArgumentNullException();
        LastCheck = null;
        // default (hard-wired) connection is for discovery only, the live connection is determined at runtime
        hardConnections = GetHardConnections(orgCode);
        // A separate token service bound to the hard-wired token URI authorises the discovery
        // client, whichever API is currently live.
        hardTokenService = new UserTokenService(localConfig, new Uri(hardConnections.ApiToken), logger);
        connectApi = new YummyWebApiClient(new Uri(hardConnections.ApiCentral), logger, messageStream, hardTokenService);
        updateFunctions = new List<Func<Connections, Task<ResultMessage>>>();
        // saved connection is the last one known, start with that
        savedConnections = LoadConnectionsOffline(localConfig, orgCode, logger);
    }
    /// <summary>
    /// Live connections win once a fetch has succeeded. Before that the cached set is used, and the
    /// hard-wired set only when nothing is cached.
    /// </summary>
    public Connections Connections => liveConnections ?? savedConnections ?? hardConnections;
    public DateTime? LastCheck { get; private set; }
    private readonly Yummy.Logging.ILoggerFacade logger;
    private readonly string orgCode;
    private readonly IAppConfig localConfig;
    private readonly Yummy.Types.IMessageStream messageStream;
    List<Func<Connections, Task<ResultMessage>>> updateFunctions;

    public const string CachedConnectionsKey = "CachedConnectionsKey";
    public UserTokenService TokenService => tokenService;

    #region hydration

    Subject<bool> apiChangedSubject = new Subject<bool>();

    public IObservable<bool> ApiChanged => apiChangedSubject.AsObservable();


    /// <summary>
    /// Returns true when the fetched set matches the cache, and returns a failed fetch unchanged.
    /// When the sets differ, it runs the update functions and emits on ApiChanged before it looks
    /// at their outcome. It then returns true or the first failing message.
    /// </summary>
    public async Task<ResultMessage<bool>> EnsureValidConnections()
    {
        var livingRes = await AreWeLive();
        if (livingRes.Success && !livingRes.Result) {
            var val = await MakeTheSwitch();
            apiChangedSubject.OnNext(true);
            if (val.Success)
                return ResultMessage.Succeed(true);
            else
                return ResultMessage<bool>.Fail(val.Message);
        } else {
            return livingRes;
        }
    }

    async Task<ResultMessage<bool>> AreWeLive()
    {
        // The cache is reloaded on every check so the comparison is against what was last saved.
        // With no cache, the hard-wired set stands in.
        savedConnections = LoadConnectionsOffline(localConfig, orgCode, logger) ?? hardConnections;
        // A discovery token is requested only when none is held yet.
        if (String.IsNullOrWhiteSpace(hardTokenService.GetToken()))
            await hardTokenService.RequestTokenAsync();
        var offline = new ConnectionsWebQuery(connectApi);
        LastCheck = DateTime.Now;
        try {
            liveConnections = await offline.GetConnectionsAsync(orgCode);
            // The fetched set gets the same hardening step that LoadConnectionsOffline applies to
            // cached sets, so both sides are compared after the same treatment.
            Connections.HardenConnections(orgCode, liveConnections, RunMode);
            logger.Debug("got live connections from {0}", hardConnections.ApiRoot);
            // The API root only chooses which log line is written. The returned result depends on
            // every key.
            bool apiChanged = savedConnections.ApiRoot != liveConnections.ApiRoot;
            bool changed = anythingChanged(savedConnections, liveConnections);
            if (!apiChanged) {
                logger.Debug("we're staying at api: {0}", liveConnections.ApiRoot);
            } else {
                logger.Info("we're moving from api: {0} to {1}", savedConnections.ApiRoot, liveConnections.ApiRoot);
            }

            // The fetched set replaces the cache whether or not anything changed.
            savedConnections = liveConnections;
            await SaveConnectionsOffline(savedConnections, localConfig, orgCode);
            // True means no key differs. Identical dictionaries give true, and
            // EnsureValidConnections then makes no switch.
            return ResultMessage.Succeed(!changed);
        } catch (Exception ex) {
            logger.Info("fuck the http");
            return ResultMessage<bool>.Fail("request connections failed: " + ex.Message);
        }

    }

    /// <summary>
    /// Checks both directions, so a key present on only one side, or a differing value, counts as a
    /// change. For example, {A:1} against {A:1, B:2} is caught by the second loop.
    /// </summary>
    private static bool anythingChanged(Connections conn1, Connections conn2)
    {
        var d1 = conn1.ToDic();
        var d2 = conn2.ToDic();
        foreach (var kvp in d1) {
            if (!d2.ContainsKey(kvp.Key))
                return true;
            if (d2[kvp.Key] != kvp.Value)
                return true;
        }

        foreach (var kvp in d2) {
            if (!d1.ContainsKey(kvp.Key))
                return true;
            if (d1[kvp.Key] != kvp.Value)
                return true;
        }

        return false;
    }



    #endregion
















    /// <summary>
    /// Passes the live set to each update function in registration order and returns the first
    /// failure, skipping the rest. It needs a completed live fetch first.
    /// </summary>
    async Task<ResultMessage> MakeTheSwitch()
    {
        if (liveConnections == null)
            throw new InvalidOperationException("you can't switch when your target is not set");
        foreach (var func in updateFunctions) {
            var res = await func(liveConnections);
            if (!res.Success)
                return res;
        }
        return ResultMessage.EmptySuccess;
    }


    /// <summary>
    /// Replaces any functions added earlier with a copy of the given sequence.
    /// </summary>
    public void SetUpdateMethods(IEnumerable<Func<Connections, Task<ResultMessage>>> funcs)
    {
        updateFunctions = new List<Func<Connections, Task<ResultMessage>>>(funcs);
    }

    public void AddUpdateMethod(Func<Connections, Task<ResultMessage>> func)
    {
        if (updateFunctions == null)
            updateFunctions = new List<Func<Connections, Task<ResultMessage>>>();
        updateFunctions.Add(func);
    }

    #region statics

    public static Connections GetSavedOrHardConnections(IAppConfig localConfig, string orgCode, ILoggerFacade logger)
    {
        return LoadConnectionsOffline(localConfig, orgCode, logger) ?? GetHardConnections(orgCode);
    }

    /// <summary>
    /// This is static and shared by all instances. It selects the hard-wired set and is passed to
    /// every hardening call, so it must be set before a manager is constructed.
    /// </summary>
    public static string RunMode { get; set; } = "Production";

    /// <summary>
    /// Three named run modes select built-in connection sets.
    /// </summary>
    public static Connections GetHardConnections(string orgCode)
    {
        switch (RunMode) {
            case "DeadlyProduction":
                return Connections.GetDeadly(orgCode);
            case "ProductionTransition":
                return Connections.GetTransition(orgCode);
            case "Production":
                return Connections.GetDefault(orgCode);
            default:
                // Any other run mode names its API root (an absolute URL such as http://127.0.0.1:5080/ is the root itself).
                return Connections.GetFromApiRoot(orgCode, Connections.GetApiRoot(RunMode));
        }
    }

    /// <summary>
    /// The key is the org code followed by CachedConnectionsKey, so org "ABC" reads
    /// "ABCCachedConnectionsKey". Returns null when nothing is stored or the text fails to
    /// deserialise or harden, and callers then use the hard-wired set.
    /// </summary>
    public static Connections LoadConnectionsOffline(IAppConfig localConfig, string orgCode, ILoggerFacade logger)
    {
        string key = orgCode + CachedConnectionsKey;
        string connectString = localConfig.Get(key);
        if (String.IsNullOrEmpty(connectString)) {
            return null;
        }
        
        IYummySerializer serialiser = new ProtobufSerializer();
        try {
            var res = new Connections(serialiser.Deserialize<Dictionary<string, string>>(connectString));
            Connections.HardenConnections(orgCode, res, RunMode);
            return res;
        } catch (Exception) {
            logger.LogError("error deserializing local connections");
            return null;
        }
    }

    /// <summary>
    /// Writes under the same key that LoadConnectionsOffline reads, and returns localConfig.Save()
    /// so callers can await persistence.
    /// </summary>
    public static Task SaveConnectionsOffline(Connections connections, IAppConfig localConfig, string orgCode)
    {
        string key = orgCode + CachedConnectionsKey;
        var dic = connections.ToDic();
        IYummySerializer s = new ProtobufSerializer();
        string connectString = s.SerializeToString(dic);
        localConfig.Set(key, connectString);
        return localConfig.Save();
    }



    #endregion
}
