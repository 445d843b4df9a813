/*
 * Checks whether the organisation's current FMS version is newer than the running one and, on
 * request, downloads the matching MSI installer from Azure Blob Storage into the app data folder
 * in ranged chunks. CheckForUpdatesAsync announces a newer version through FoundNewVersion.
 * BeginDownloadAsync then starts one background download loop at a time, guarded by downloadTask.
 * The loop emits DownloadProgressed once per chunk and ends with either ReadyToInstall, carrying
 * the saved file path, or GotAProblem, carrying the exception message. UpdateConnections swaps the
 * connection settings that the next download reads and refreshes the ApiServer label.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Specialized;
using Yummy.App;
using Yummy.Central;
using Yummy.Logging;
using Yummy.Types;

namespace GalviVan.App
{
    public class FMSUpdateService : BindableBase
    {
        /// <summary>
        /// Container that holds the installers; it also prefixes the path written to the log.
        /// </summary>
        private const string CONTAINER_NAME = "fms";
        private Connections connections;
        private readonly ILoggerFacade logger;
        private readonly FarmAppSettings farmApp;
        /// <summary>
        /// The subjects stay private; consumers only get the AsObservable wrappers, so they can
        /// listen but cannot push values.
        /// </summary>
        private readonly Subject<SemVersion> foundNewVersionSubject = new();
        private readonly Subject<ProgressMessage> downloadProgressedSubject = new();
        private readonly Subject<string> readyToInstallSubject = new();
        private readonly Subject<string> problemSubject = new();
        /// <summary>
        /// Non-null while a download loop is running; the loop sets it back to null when it ends,
        /// so a later BeginDownloadAsync can start a fresh one.
        /// </summary>
        private Task downloadTask;
        private string platform;

        public FMSUpdateService(FarmAppSettings farmApp, Connections connections, ILoggerFacade logger, string platform)
        {
            this.farmApp = farmApp ?? throw new ArgumentNullException();
            this.connections = connections ?? throw new ArgumentNullException();
            this.logger = logger ?? throw new ArgumentNullException();
            CurrentVersion = farmApp.CurrentVersion;
            // For example, platform "x64" becomes "-x64" and gives the file name "FMSInstaller" +
            // target + "-x64.msi"; a null or empty platform adds no suffix.
            this.platform = string.IsNullOrEmpty(platform) ? "" : "-" + platform;
            ApiServer = getApiNickName(connections.ApiCentral);
        }

        public SemVersion CurrentVersion { get; private set; }
        public SemVersion TargetVersion { get; private set; }
        public string ApiServer { get; private set; }

        public IObservable<SemVersion> FoundNewVersion => foundNewVersionSubject.AsObservable();
        public IObservable<ProgressMessage> DownloadProgressed => downloadProgressedSubject.AsObservable();

        public IObservable<string> ReadyToInstall => readyToInstallSubject.AsObservable();

        public IObservable<string> GotAProblem => problemSubject.AsObservable();

        public async Task CheckForUpdatesAsync(double delaySeconds = 0)
        {
            await Task.Delay(TimeSpan.FromSeconds(delaySeconds));
           
            // Only a strictly greater org version raises FoundNewVersion; an equal or older
            // version emits nothing. The comparison reads farmApp.CurrentVersion directly, not the
            // CurrentVersion property captured in the constructor.
            if (farmApp.Org.CurrentFMSVersion.GreaterThan(farmApp.CurrentVersion))
            {
                foundNewVersionSubject.OnNext(farmApp.Org.CurrentFMSVersion);
            }
        }

        public async Task BeginDownloadAsync()
        {
            // A second call while a download is running does nothing. The loop's task is not
            // awaited here, so callers learn the outcome from the observables, not from the
            // returned task.
            if (downloadTask == null)
            {
                downloadTask = downloadLoopAsync();
            }
        }

        private async Task downloadLoopAsync()
        {
            var downloaded = false;
            // The target is read once, so a change to the org version during this run does not
            // affect which file is fetched.
            var target = farmApp.Org.CurrentFMSVersion;
            var path = CONTAINER_NAME;
            var fileName = $"FMSInstaller{target}{platform}.msi";
            var savedFilePath = Path.Combine(farmApp.AppDataFolder, fileName);
            logger.Info("downloading {0}",path + "/" + fileName);
            
            try
            {
                var blobServiceClient = new BlobServiceClient(connections.InstallerBlobStorage);

                var container = blobServiceClient.GetBlobContainerClient(CONTAINER_NAME);
                if (!await container.ExistsAsync())
                {
                    throw new Exception("FMS installer container does not exist");
                }
                var installerBlob = container.GetBlockBlobClient(fileName);
                if (!await installerBlob.ExistsAsync())
                {
                    throw new Exception($"FMS installer not available for {target}");
                }

                // The properties request supplies ContentLength, which is used both for the skip
                // check and for the end-of-loop test.
                var blobDownloadInfoResponse = await installerBlob.GetPropertiesAsync();
                long offset = 0;
                long bufflength = 1024000;// 1M per partial download
                long length = blobDownloadInfoResponse.Value.ContentLength;

                FileInfo fileInfo = new FileInfo(savedFilePath);
                if (fileInfo.Exists && fileInfo.Length == length) // this test is almost meaningless as we can't be sure the downloaded file is correct
                {
                    downloaded =  true;
                }
                // FileMode.Append creates the file or positions at its end, so bytes left from an
                // earlier interrupted run are kept and the download continues after them.
                // FileShare.None keeps other openers out while chunks are written.
                using (var saveStream = new FileStream(savedFilePath, FileMode.Append, FileAccess.Write, FileShare.None))
                {
                    while (!downloaded)
                    {
                        // Multiplying by 100 before dividing keeps integer division from
                        // truncating to zero; for example, 512,000 of 1,024,000 gives 50.
                        var percentComplete = (int)(offset*100 / length);
                        // The offset follows the file's real position, so each request starts
                        // exactly where the appended data ends.
                        offset = saveStream.Position;
                        var range = new global::Azure.HttpRange(offset, bufflength);
                        var result = await installerBlob.DownloadAsync(range);
                        await result.Value.Content.CopyToAsync(saveStream);
                        // Done once the requested range reaches the blob's end. With a length of
                        // 2,500,000, the ranges start at 0, 1,024,000 and 2,048,000, and 2,048,000
                        // + 1,024,000 >= 2,500,000 stops the loop.
                        if (offset + bufflength >= length)
                        {
                            downloaded = true;
                        }
                        downloadProgressedSubject.OnNext(new ProgressMessage("downloadUpdate", percentComplete, "downloading..."));
                    }
                }
                if (downloaded)
                {
                    readyToInstallSubject.OnNext(savedFilePath);
                }
            }
            catch (Exception ex)
            {
                // Failures such as a missing container or blob, a network error or a file error
                // are reported only as text. The partly written file stays on disk for the next
                // attempt to append to.
                problemSubject.OnNext(ex.Message);
            }

            // Reached after both success and failure, because the catch swallows the exception.
            downloadTask = null;
        }

        /// <summary>
        /// Later downloads use the new InstallerBlobStorage. The property-change notification lets
        /// bound views pick up the new ApiServer label. The method always reports success.
        /// </summary>
        public Task<ResultMessage> UpdateConnections(Connections conns)
        {
            connections = conns;
            ApiServer = getApiNickName(connections.ApiCentral);
            OnPropertyChanged(nameof(ApiServer));
            return Task.FromResult(ResultMessage.EmptySuccess);
        }

        /// <summary>
        /// The first matching substring wins and the match is case-sensitive. A URL containing both
        /// "transition" and "talredex" gives "talredex v2", because that case is checked first. A
        /// null URL or no match gives "unknown".
        /// </summary>
        private string getApiNickName(string apiurl)
        {
            switch (apiurl)
            {
                case null: return "unknown";
                case var _ when apiurl.Contains("staging"): return "staging";
                case var _ when apiurl.Contains("testing"): return "testing";
                case var _ when apiurl.Contains("transition"): return "talredex v2";
                case var _ when apiurl.Contains("talredex"): return "talredex";
                case var _ when apiurl.Contains("deadly"): return "talredex hq";
                case var _ when apiurl.Contains("local"): return "local";
                default: return "unknown";
            }
        }
    }
}
