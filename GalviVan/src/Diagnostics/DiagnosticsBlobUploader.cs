/*
 * Uploads a diagnostics bundle to Azure blob storage: first a text blob holding the caller's extra
 * information, then each local file path given. Every blob name starts with one UTC timestamp and
 * the station name, so all blobs from one run share a prefix. Progress goes out through two
 * subjects: per-file percentages from the upload callback, and an overall percentage after each
 * path. Failures come back as failed ResultMessages rather than exceptions. UpdateConnectionsAsync
 * replaces the blob service client when the diagnostics connection string changes.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Azure.Storage.Blobs;
using Yummy.Central;
using GalviVan.Cloud;
using Yummy.Logging;
using Yummy.Types;

namespace GalviVan.Diagnostics;

public class DiagnosticsBlobUploader : AzureBlobClientBase
{
    private readonly string stationName;

    private readonly Subject<int> currentFileProgressSubject = new();
    private readonly Subject<int> totalProgressSubject = new();

    public IObservable<int> CurrentFileProgressChanged => currentFileProgressSubject.AsObservable();
    public IObservable<int> TotalProgressChanged => totalProgressSubject.AsObservable();
    
    public DiagnosticsBlobUploader(string connectionString, string organisationCode, string stationName, ILoggerFacade logger) : base(organisationCode, connectionString, string.Empty, logger)
    {
	    this.stationName = stationName;
    }

    public async Task<ResultMessage> UploadDiagnosticsData(string extraInfo, string[] filePaths, CancellationToken? cancellationToken = null)
    {
        // The timestamp is taken once, so the extra-info blob and every file blob of this run
        // carry the same prefix.
        var datetime = DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss");
        try
        {
            // Resets overall progress to 0 before anything is uploaded.
            totalProgressSubject.OnNext(0);
            var extraInfoResult = await UploadBlobAsStringAsync(datetime+"-"+stationName+"-extra.txt", extraInfo, cancellationToken);
            if (extraInfoResult.Success == false)
            {
                return ResultMessage.Fail("Extra diagnostics data upload failed.");
            }
            for (int count = 0; count < filePaths.Length; count++)
            {
                var filePath = filePaths[count];
                // A relative or malformed path makes the Uri constructor throw, which the catch
                // below turns into a failed result.
                var uri = new Uri(filePath);
                if (uri.IsFile)
                {
                    var filename = Path.GetFileName(uri.LocalPath);
                    var blobName = $"{datetime}-{stationName}-{filename}";
                    var uploadResult =
                        await UploadBlobFromFileWithTrackingAsync(blobName, filePath, a => currentFileProgressSubject.OnNext(a), cancellationToken);
                    if (uploadResult.Success == false)
                    {
                        return ResultMessage.Fail("Upload failed for the following file: " + filename+". Please try again later.");
                    }
                    // Dividing by Length+1 keeps the value below 100 until the final emit; with 3
                    // files it reports 25, 50 and 75, then 100.
                    totalProgressSubject!.OnNext((int)Math.Ceiling(((double)count+1) / (filePaths.Length+1) *100 ));
                }
                else
                {
                    totalProgressSubject!.OnNext((int)Math.Ceiling(((double)count+1) / (filePaths.Length+1) *100 ));
                }
                
            } 
            totalProgressSubject!.OnNext(100);
            
        }
        catch (Exception ex)
        {
            logger.Error(ex);
            return ResultMessage.Fail(ex.Message);
        }

        return ResultMessage.EmptySuccess;
    }

    public override async Task<ResultMessage> UpdateConnectionsAsync(Connections connections)
    {
        var cs = connections.AzureDiagnosticsBlobStorage;
        // The same connection string is a no-op that reports success.
        if (cs == connectionString) { return ResultMessage.EmptySuccess; }
        try
        {
            // The client is built before any field changes, so a bad connection string leaves the
            // current client and string in place.
            var newClient = new BlobServiceClient(cs);
            connectionString = cs;
            blobClient = newClient;
            // The container reference is cleared so none from the previous client is kept.
            blobContainer = null;
            if (Initialised == false)
            {
                Initialised = true;
            }        
        }
        catch (Exception ex)
        {
            logger.Error("Error creating new DiagnosticsAzureBlobClient, staying at the current one");
            logger.Error(ex);
            return ResultMessage.Fail(ex.Message);
        }
        return ResultMessage.EmptySuccess;
    }
}
