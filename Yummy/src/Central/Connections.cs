/*
 * Holds every endpoint and connection value the client uses. The values are read from a string
 * dictionary keyed by property name, and the object can turn itself back into such a dictionary.
 * The static Get* factories build that dictionary through DefaultConnections for a fixed or given
 * API root, and some then adjust single values. OverrideApiRoot and HardenConnections move an
 * existing instance to another root. They recompute the auth server and the three root-derived
 * URLs and leave every queue, storage and key value as it was. The URL helpers are plain
 * concatenations and expect roots that already end in a slash.
 */
namespace Yummy.Central;

public class Connections
{
    //Set base url
    public string AuthServer { get; private set; }
    public string ApiRoot { get; private set; }

    //generate urls
    public string ApiToken { get; private set; }
    public string ApiCentral{ get; private set; }
    public string ApiFarm { get; private set; }

    //Configure connections
    public string AzureFieldEventQueueName { get; private set; }
    public string AzureEventQueueNamespace { get; private set; }
    public string AzurePhotoBlobStorage { get; private set; }
    public string AzurePassportBlobStorage { get; private set; }
    public string AzureDiagnosticsBlobStorage { get; private set; }
    
    public string AzureQABlobStorage { get; private set; }
    public string AzureWeatherEventHub { get; private set; }
    public string DeepFieldQueueName { get; private set; }
    public string FieldBusSender { get; private set; }
    public string FieldBusWorker { get; private set; }
    public string FieldAppQueueName { get; private set; }
    public string InstallerBaseUrl { get; private set; }
    public string InstallerBlobStorage { get; private set; }
    public string SendGridApiKey { get; private set; }
    public string IbexLicence { get; private set; }
    
    // Redis cache configuration
    public string RedisCacheEndpoint { get; private set; }
    public string RedisCachePassword { get; private set; }


    /// <summary>
    /// Each value is looked up under the property's own name. The indexer throws
    /// KeyNotFoundException when a key is absent, so every key read that way is required. The three
    /// values read with TryGetValue stay null when missing.
    /// </summary>
    public Connections(Dictionary<string, string> conns)
    {
        this.AuthServer = conns[nameof(this.AuthServer)];
        this.ApiRoot = conns[nameof(this.ApiRoot)];
        this.ApiToken = conns[nameof(this.ApiToken)];
        this.ApiCentral = conns[nameof(this.ApiCentral)];
        this.ApiFarm = conns[nameof(this.ApiFarm)];

        this.AzureFieldEventQueueName = conns[nameof(this.AzureFieldEventQueueName)];
        this.AzureEventQueueNamespace = conns[nameof(this.AzureEventQueueNamespace)];
        this.AzurePhotoBlobStorage = conns[nameof(this.AzurePhotoBlobStorage)];
        this.AzureQABlobStorage = conns[nameof(this.AzureQABlobStorage)];
        this.AzurePassportBlobStorage = conns[nameof(this.AzurePassportBlobStorage)];
        if (conns.TryGetValue(nameof(this.AzureDiagnosticsBlobStorage), out var dagUrl))
        {
            this.AzureDiagnosticsBlobStorage = dagUrl;
        }
        
        this.AzureWeatherEventHub  = conns[nameof(this.AzureWeatherEventHub)];
        this.DeepFieldQueueName = conns[nameof(this.DeepFieldQueueName)];
        this.FieldBusSender = conns[nameof(this.FieldBusSender)];
        this.FieldBusWorker = conns[nameof(this.FieldBusWorker)];
        this.FieldAppQueueName = conns[nameof(this.FieldAppQueueName)];
        this.InstallerBaseUrl = conns[nameof(this.InstallerBaseUrl)];
        this.InstallerBlobStorage = conns[nameof(this.InstallerBlobStorage)];

        if (conns.TryGetValue(nameof(this.SendGridApiKey), out var sgApi))
        {
            this.SendGridApiKey = sgApi;
        }

        if (conns.TryGetValue(nameof(this.IbexLicence), out var lic))
        {
            this.IbexLicence = lic;
        }
    }
    
    /// <summary>
    /// Adds a trailing slash to the root if needed, then applies the same auth rule as
    /// DefaultConnections.GetConnectionsFromApiRoot. Because &amp;&amp; binds tighter than ||, the
    /// test reads: production host, or contains "staging", or (parses as absolute and is loopback).
    /// The conditional then picks either the root or the fixed AuthServer. A null apiRoot throws at
    /// EndsWith.
    /// </summary>
    public void OverrideApiRoot(string orgCode, string apiRoot)
    {
        var root = apiRoot.EndsWith("/") ? apiRoot : apiRoot + "/";
        var authRoot = root.Contains("api.farmplatform.example") || root.Contains("staging")
                       || Uri.TryCreate(root, UriKind.Absolute, out var u) && u.IsLoopback ? root : DefaultConnections.AuthServer;

        this.AuthServer = authRoot;
        this.ApiRoot = root;

        // ApiToken follows the auth root, while ApiCentral and ApiFarm follow the API root. For
        // root R/ and org HO, these become R/central/ and R/api/HO/.
        this.ApiToken = Connections.GetApiToken(authRoot);
        this.ApiCentral = Connections.GetApiCentral(root);
        this.ApiFarm = Connections.GetApiFarm(root, orgCode);
    }

    /// <summary>
    /// Uses the same keys the constructor reads, so the result can be passed back to it. Values
    /// that were never set appear as null entries.
    /// </summary>
    public Dictionary<string, string> ToDic()
    {
        return new Dictionary<string, string>
        {
            {nameof(this.AuthServer), AuthServer},
            {nameof(this.ApiRoot), ApiRoot},
            {nameof(this.ApiToken), ApiToken},
            {nameof(this.ApiCentral), ApiCentral},
            {nameof(this.ApiFarm), ApiFarm},
            {nameof(this.AzureFieldEventQueueName), AzureFieldEventQueueName},
            {nameof(this.AzureEventQueueNamespace), AzureEventQueueNamespace},
            {nameof(this.AzurePhotoBlobStorage), AzurePhotoBlobStorage},
            {nameof(this.AzurePassportBlobStorage), AzurePassportBlobStorage},
            {nameof(this.AzureDiagnosticsBlobStorage), AzureDiagnosticsBlobStorage},
            {nameof(this.AzureQABlobStorage), AzureQABlobStorage},
            {nameof(this.AzureWeatherEventHub), AzureWeatherEventHub},
            {nameof(this.DeepFieldQueueName), DeepFieldQueueName},
            {nameof(this.FieldBusSender), FieldBusSender},
            {nameof(this.FieldBusWorker), FieldBusWorker},
            {nameof(this.FieldAppQueueName), FieldAppQueueName},
            {nameof(this.InstallerBaseUrl), InstallerBaseUrl},
            {nameof(this.InstallerBlobStorage), InstallerBlobStorage},
            {nameof(this.SendGridApiKey), SendGridApiKey},
            {nameof(this.IbexLicence), IbexLicence},
            {nameof(this.RedisCacheEndpoint), RedisCacheEndpoint},
            {nameof(this.RedisCachePassword), RedisCachePassword}
        };
    }

    // Helper method to determine API root URL based on run mode
    public static string GetApiRoot(string runMode)
    {
        // Matching is exact and case-sensitive. An absolute URL (e.g. http://127.0.0.1:5080/) is
        // the root itself. Any other unrecognised mode, including null, falls back to the
        // production root.
        return runMode switch
        {
            "DeadlyProduction" => "http://legacy.farmplatform.example:5550/",
            "Testing" => "https://testing.farmplatform.example/",
            "Staging" => "https://staging.farmplatform.example/",
            "ProductionTransition" => "https://transition.farmplatform.example/", // Production Transition environment
            "Production" => "https://api.farmplatform.example/",
            _ when Uri.IsWellFormedUriString(runMode, UriKind.Absolute) => runMode,
            _ => "https://api.farmplatform.example/",
        };
    }


    // Applies the API root for the given run mode to the connections
    public static void HardenConnections(string orgCode, Connections connections, string runMode)
    {
        // The Staging root contains "staging" and the Production root contains the production
        // host, so both serve auth from the root itself. Testing, ProductionTransition and
        // DeadlyProduction roots match neither rule and keep the fixed AuthServer.
        var apiRoot = GetApiRoot(runMode);
        connections.OverrideApiRoot(orgCode, apiRoot);
    }

    // Convenience methods for different environment modes
    public static Connections GetDefault(string orgCode)
    {
        // The production root contains the production host, so auth is served from that root and
        // not from the AuthServer constant.
        return new Connections(DefaultConnections.GetConnections(orgCode));
    }
    
    public static Connections GetDebug(string orgCode)
    {
        // A localhost root is a loopback root, so auth is served from the root itself. Only the
        // event queue is switched to the test queue.
        var d= new Connections(DefaultConnections.GetConnectionsFromApiRoot(orgCode, "https://localhost:5001/"));
        d.AzureFieldEventQueueName = DefaultConnections.AzureFieldEventQueueNameDebug;

        return d;
    }

    /// <summary>
    /// Starts the same way as GetDebug, then moves auth to the local development auth server.
    /// ApiToken must be recomputed because the dictionary derived it from the loopback API root.
    /// Changing AuthServer alone would leave the token endpoint on that root.
    /// </summary>
    public static Connections GetDebugAuth(string orgCode)
    {
        var d = new Connections(DefaultConnections.GetConnectionsFromApiRoot(orgCode, "https://localhost:5001/"));
        d.AuthServer = DefaultConnections.AuthServerDev;
        d.ApiToken = Connections.GetApiToken(DefaultConnections.AuthServerDev);
        d.AzureFieldEventQueueName = DefaultConnections.AzureFieldEventQueueNameDebug;

        return d;
    }
    
    /// <summary>
    /// This root and the testing and transition roots below already end in a slash. None of them
    /// matches the auth rule, so each gets the fixed AuthServer.
    /// </summary>
    public static Connections GetDeadly(string orgCode)
    {
        return new Connections(DefaultConnections.GetConnectionsFromApiRoot(orgCode, "http://legacy.farmplatform.example:5550/"));
    }
    
    public static Connections GetTesting(string orgCode)
    {
        return new Connections(DefaultConnections.GetConnectionsFromApiRoot(orgCode, "https://testing.farmplatform.example/"));
    }
    
    /// <summary>
    /// The staging root contains "staging", so its token endpoint sits on the staging root itself.
    /// </summary>
    public static Connections GetStaging(string orgCode)
    {
        return new Connections(DefaultConnections.GetConnectionsFromApiRoot(orgCode, "https://staging.farmplatform.example/"));
    }

    public static Connections GetTransition(string orgCode)
    {
        return new Connections(DefaultConnections.GetConnectionsFromApiRoot(orgCode, "https://transition.farmplatform.example/"));
    }

    /// <summary>
    /// A root without a trailing slash gets one appended. All queue, storage and key values come
    /// from the DefaultConnections constants whatever the root.
    /// </summary>
    public static Connections GetFromApiRoot(string orgCode, string yummyRoot)
    {
        return new Connections(DefaultConnections.GetConnectionsFromApiRoot(orgCode, yummyRoot));
    }

    /// <summary>
    /// Appends the token path directly, so the issuer must end in a slash: A/ gives
    /// A/connect/token/.
    /// </summary>
    public static string GetApiToken(string issuer)
    {
        return issuer + "connect/token/";
    }

    public static string GetApiCentral(string apiRoot)
    {
        return apiRoot + "central/";
    }

    public static string GetApiFarm(string apiRoot, string orgCode)
    {
        // The org code is inserted as given, with no escaping. A null org code concatenates as
        // empty and gives R/api//.
        return apiRoot + "api/" + orgCode + "/";
    }
}
