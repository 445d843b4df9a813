/*
 * Checks whether the organisation publishes a newer field app version and downloads the matching
 * installer from blob storage into the app data folder. CheckForUpdatesAsync sets TargetVersion
 * and signals FoundNewVersion when that version is greater than CurrentVersion. BeginDownloadAsync
 * then starts one background download of TargetVersion. The download resumes a partial file,
 * reports progress, and ends with ReadyToInstall carrying the file path or with GotAProblem
 * carrying the error message. TargetVersion must be set before downloading, because the installer
 * name is built from it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using Yummy.Central;
using GalviVan.App;
using Yummy.Logging;
using Yummy.Types;


namespace GalviVan.App;

public class FieldAppUpdateService
{
    readonly Connections connections;
    readonly ILoggerFacade logger;
    readonly IOrganisationQuery organisationQuery;
    readonly string orgCode;
    readonly string appDataFolder;

    public FieldAppUpdateService(IOrganisationQuery organisationQuery, Connections connections, ILoggerFacade logger, string orgCode, SemVersion currentVersion, string appDataFolder)
    {
        this.organisationQuery = organisationQuery ?? throw new ArgumentNullException();
        this.connections = connections ?? throw new ArgumentNullException();
        this.logger = logger ?? throw new ArgumentNullException();
        this.orgCode = orgCode ?? throw new ArgumentNullException();
        this.appDataFolder = appDataFolder ?? throw new ArgumentNullException();
        this.CurrentVersion = currentVersion ?? throw new ArgumentNullException();
    }

    public SemVersion CurrentVersion { get; private set; }
    public SemVersion TargetVersion { get; private set; }

    /// <summary>
    /// While this holds a running download, BeginDownloadAsync starts no second one. The loop
    /// clears it when it ends, whether or not it succeeded.
    /// </summary>
    Task downloadTask;
    // messages
    Subject<SemVersion> foundNewVersionSubject = new Subject<SemVersion>();
    public IObservable<SemVersion> FoundNewVersion => foundNewVersionSubject.AsObservable();
    Subject<ProgressMessage> downloadProgressedSubject = new Subject<ProgressMessage>();
    public IObservable<ProgressMessage> DownloadProgressed => downloadProgressedSubject.AsObservable();
    Subject<string> readyToInstallSubject = new Subject<string>();
    public IObservable<string> ReadyToInstall => readyToInstallSubject.AsObservable();
    Subject<string> problemSubject = new Subject<string>();
    public IObservable<string> GotAProblem => problemSubject.AsObservable();

    // commands

    public async Task CheckForUpdatesAsync(double delaySeconds = 0)
    {
        // The delay runs first, and zero means none. Any error from the organisation query is
        // swallowed, which leaves TargetVersion unchanged and emits nothing.
        await Task.Delay(TimeSpan.FromSeconds(delaySeconds));
        Organisation org = null;
        try {
            org = await organisationQuery.GetAsync(orgCode);
        } catch {
        }

        if (org != null) {
            if (org.CurrentFieldAppVersion.GreaterThan(CurrentVersion)) {
                foundNewVersionSubject.OnNext(org.CurrentFieldAppVersion);
            }
            // TargetVersion is set even when the published version is not newer, so a later
            // download fetches whatever is published.
            TargetVersion = org.CurrentFieldAppVersion;
        }
    }

    /// <summary>
    /// starts a background task to download the update file. subscribe to successive events 
    /// t check on progress.
    /// </summary>
    public async Task BeginDownloadAsync()
    {
        if (downloadTask == null)
            downloadTask = downloadLoopAsync();
    }

    async Task downloadLoopAsync()
    {
        bool downloaded = false;
        // The version is captured once, so changing TargetVersion during a download does not alter
        // the file being fetched.
        var version = TargetVersion;
        string blobContainer = "fieldapp";
        // The file name embeds the version's string form, and the file is saved under that name in
        // the app data folder.
        string fileName = $"SetupFieldApp{version}.msi";
        string savedFilePath = Path.Combine(appDataFolder, fileName);
        logger.Info("downloading {0}", blobContainer + "/" + fileName);
        // see if the blob is there and get its length. 
        try {
            var blobClient = new BlobServiceClient(connections.InstallerBlobStorage);
            BlobContainerClient container = blobClient.GetBlobContainerClient(blobContainer);
            if (!await container.ExistsAsync())
                throw new Exception("FieldApp installer container does not exist");
            BlockBlobClient installerBlob = container.GetBlockBlobClient(fileName);
            if (!await installerBlob.ExistsAsync())
                throw new Exception($"FieldApp installer not available for {version}");
            BlobProperties properties = await installerBlob.GetPropertiesAsync();
            // the blob is there, let's see if the file exists on this machine
            long offset = 0;
            // Each range request asks for up to 1,024,000 bytes.
            long bufflength = 1024000;

            long length = properties.ContentLength;
            FileInfo fI = new FileInfo(savedFilePath);
            
            // A local file whose length equals the blob's counts as complete. No range is then
            // requested and ReadyToInstall fires at once.
            if (fI.Exists && fI.Length == length) {
                downloaded = true;
            }
            // Append mode keeps any partial file from an earlier run, so the loop resumes at its
            // current length.
            using (FileStream saveStream = new FileStream(savedFilePath, FileMode.Append, FileAccess.Write, FileShare.None)) {
                while (!downloaded) {
                    // This is an integer percent of the blob length, so an offset of 1,024,000 out
                    // of 3,000,000 gives 34.
                    var percentComplete = (int)((offset * 100) / length);
                    // The next range starts where the file currently ends.
                    offset = saveStream.Position;
                    var range = new HttpRange(offset, bufflength);
                    var installerStream = await installerBlob.DownloadAsync(range);
                    await installerStream.Value.Content.CopyToAsync(saveStream);
                    // The loop ends once the requested range reaches the blob length.
                    if (offset + bufflength >= length) {
                        downloaded = true;
                    }
                    downloadProgressedSubject.OnNext(new ProgressMessage("downloadUpdate", percentComplete, "downloading..."));
                }
            }
            if (downloaded) {
                readyToInstallSubject.OnNext(savedFilePath);
            }
        } catch (Exception ex) {
            problemSubject.OnNext(ex.Message);
        }
        // if it fails, service may wish to try again
        downloadTask = null;
    }
}
