namespace Yummy.Central;

/// <summary>
/// Keys naming entries under the ClientConnections configuration section; each value equals its own
/// member name via nameof, so renaming a member changes the key looked up.
/// </summary>
public static class ConnectionKeys
{
    /// <summary>
    /// Configuration section under which the connection keys below are read.
    /// </summary>
    public const string ConnectionsConfigSection = "ClientConnections";

    public const string AuthServer = nameof(AuthServer);
    public const string ApiRoot = nameof(ApiRoot);
    public const string ApiToken = nameof(ApiToken);

    public const string ApiCentral = nameof(ApiCentral);
    public const string ApiFarm = nameof(ApiFarm);

    public const string AzureFieldEventQueueName = nameof(AzureFieldEventQueueName);
    public const string AzureEventQueueNamespace = nameof(AzureEventQueueNamespace);
    public const string AzureWeatherEventHub = nameof(AzureWeatherEventHub);

    public const string DeepFieldQueueName = nameof(DeepFieldQueueName);

    public const string FieldBusSender = nameof(FieldBusSender);
    public const string FieldBusWorker = nameof(FieldBusWorker);
    public const string FieldAppQueueName = nameof(FieldAppQueueName);

    public const string InstallerBaseUrl = nameof(InstallerBaseUrl);
    public const string InstallerBlobStorage = nameof(InstallerBlobStorage);
    public const string IbexLicence = nameof(IbexLicence);

    public const string SendGridApiKey = nameof(SendGridApiKey);
    public const string RedisConnectionString = nameof(RedisConnectionString);

    //for uploading worker photos to group blob
    public const string AzurePhotoBlobStorage = nameof(AzurePhotoBlobStorage);
    //for uploading passport images to group blob
    public const string AzurePassportBlobStorage = nameof(AzurePassportBlobStorage);
    //for uploading yummy logs to group blob container
    public const string AzureDiagnosticsBlobStorage = nameof(AzureDiagnosticsBlobStorage);
    //for uploading contractor and grower qa documents (safework method, pesticide certificate, etc) to group blob container
    public const string AzureQABlobStorage = nameof(AzureQABlobStorage);
}
