/*
 * Supplies the built-in connection values as constants. It assembles them, together with URLs
 * derived from a chosen API root, into the string dictionary that the Connections constructor
 * reads. GetConnections is the production-root shortcut. GetConnectionsFromApiRoot does the work:
 * it normalises the root, picks the auth root and fills each key from the matching constant.
 */
namespace Yummy.Central;

public static class DefaultConnections
{
    /// <summary>
    /// Local auth server that Connections.GetDebugAuth switches to. GetConnectionsFromApiRoot never
    /// selects it.
    /// </summary>
    public const string AuthServerDev = "https://localhost:7253/";


    /// <summary>
    /// Fallback auth root for any API root that is not the production host, does not contain
    /// "staging" and is not loopback.
    /// </summary>
    public const string AuthServer = "https://auth.farmplatform.example/";
    public const string ApiRoot = "https://api.farmplatform.example/";
    public const string AzureFieldEventQueueName = "fieldappqueue";
    public const string PeldelioFieldEventQueueName = "fieldappeventqueue";
    /// <summary>
    /// Queue name that both debug factories put in place of AzureFieldEventQueueName.
    /// </summary>
    public const string AzureFieldEventQueueNameDebug = "testfieldappqueue";
    public const string CacheQueueName = "cachequeue";
    public const string AzureEventQueueNamespace = "Endpoint=sb://fieldbus.farmplatform.example/;SharedAccessKeyName=RootManageSharedAccessKey;SharedAccessKey=<ROOT_SHARED_ACCESS_KEY>";
    public const string AzurePhotoBlobStorage = "DefaultEndpointsProtocol=https;AccountName=<PHOTO_STORAGE_ACCOUNT>;AccountKey=<PHOTO_STORAGE_KEY>;EndpointSuffix=core.windows.net";
    public const string AzurePassportBlobStorage = "azure-blah-blah";
    public const string AzureDiagnosticsBlobStorage = "DefaultEndpointsProtocol=https;AccountName=<DIAGNOSTICS_STORAGE_ACCOUNT>;AccountKey=<DIAGNOSTICS_STORAGE_KEY>;EndpointSuffix=core.windows.net";
    
    public const string AzureQABlobStorage = "DefaultEndpointsProtocol=https;AccountName=<QA_STORAGE_ACCOUNT>;AccountKey=<QA_STORAGE_KEY>;EndpointSuffix=core.windows.net";

    public const string AzureWeatherEventHub = "azure-blah-blah";
    public const string DeepFieldQueueName = "deepfieldqueue";
    public const string FieldBusSender = "Endpoint=sb://fieldbus.farmplatform.example/;SharedAccessKeyName=FieldBusSender;SharedAccessKey=<FIELD_BUS_SENDER_KEY>";
    public const string FieldBusWorker = "Endpoint=sb://fieldbus.farmplatform.example/;SharedAccessKeyName=FieldBusWorker;SharedAccessKey=<FIELD_BUS_WORKER_KEY>";
    /// <summary>
    /// Holds the same value as AzureFieldEventQueueName, but each fills its own dictionary key.
    /// </summary>
    public const string FieldAppQueueName = "fieldappqueue";
    public const string InstallerBaseUrl = "https://installers.farmplatform.example/";
    public const string InstallerBlobStorage = "DefaultEndpointsProtocol=https;AccountName=<INSTALLER_STORAGE_ACCOUNT>;AccountKey=<INSTALLER_STORAGE_KEY>;EndpointSuffix=core.windows.net";
    public const string SendGridApiKey = "<SENDGRID_API_KEY>";
    public const string IbexLicence = "<IBEX_LICENCE_KEY>";
    
    public const string RedisCacheEndpoint = "cache.farmplatform.example:6380";
    public const string RedisCachePassword = "<REDIS_CACHE_PASSWORD>";
    
    public static Dictionary<string,string> GetConnections(string orgCode)
    {
        return DefaultConnections.GetConnectionsFromApiRoot(orgCode, ApiRoot);
    }
    
    public static Dictionary<string,string> GetConnectionsFromApiRoot(string orgCode, string yummynetroot)
    {
        // A null root throws here. A root without a trailing slash gets one, so the later
        // concatenations form paths such as R/central/.
        var root = yummynetroot.EndsWith("/") ? yummynetroot : yummynetroot + "/";
        // Auth is served from the API root itself only when the root is the production API host,
        // contains "staging" or is a loopback address (a server on this machine). Any other root,
        // including testing and transition, uses the fixed AuthServer.
        var authRoot = root.Contains("api.farmplatform.example") || root.Contains("staging")
                       || Uri.TryCreate(root, UriKind.Absolute, out var u) && u.IsLoopback ? root : DefaultConnections.AuthServer;

        // The first two keys use nameof on this class's constants, which yields "AuthServer" and
        // "ApiRoot", the same names as the Connections properties, so the constructor finds them.
        // The three URL entries are computed from the two roots, and every other entry is the
        // constant of the same name. With root R/ and org HO, ApiFarm is R/api/HO/.
        return new Dictionary<string, string>
        {
            {nameof(AuthServer), authRoot},
            {nameof(ApiRoot), root},
            {nameof(Connections.ApiToken), Connections.GetApiToken(authRoot)},
            {nameof(Connections.ApiCentral), Connections.GetApiCentral(root)},
            {nameof(Connections.ApiFarm), Connections.GetApiFarm(root, orgCode)},
            {nameof(Connections.AzureFieldEventQueueName), DefaultConnections.AzureFieldEventQueueName},
            {nameof(Connections.AzureEventQueueNamespace), DefaultConnections.AzureEventQueueNamespace},
            {nameof(Connections.AzurePhotoBlobStorage), DefaultConnections.AzurePhotoBlobStorage},
            {nameof(Connections.AzurePassportBlobStorage), DefaultConnections.AzurePassportBlobStorage},
            {nameof(Connections.AzureDiagnosticsBlobStorage), DefaultConnections.AzureDiagnosticsBlobStorage},
            {nameof(Connections.AzureQABlobStorage), DefaultConnections.AzureQABlobStorage},
            {nameof(Connections.AzureWeatherEventHub), DefaultConnections.AzureWeatherEventHub},
            {nameof(Connections.DeepFieldQueueName), DefaultConnections.DeepFieldQueueName},
            {nameof(Connections.FieldBusSender), DefaultConnections.FieldBusSender},
            {nameof(Connections.FieldBusWorker), DefaultConnections.FieldBusWorker},
            {nameof(Connections.FieldAppQueueName), DefaultConnections.FieldAppQueueName},
            {nameof(Connections.InstallerBaseUrl), DefaultConnections.InstallerBaseUrl},
            {nameof(Connections.InstallerBlobStorage), DefaultConnections.InstallerBlobStorage},
            {nameof(Connections.SendGridApiKey), DefaultConnections.SendGridApiKey},
            {nameof(Connections.IbexLicence), DefaultConnections.IbexLicence}
        };
    }
}
