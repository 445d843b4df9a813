/*
 * Wraps one Azure Blob Storage container behind methods that return ResultMessage values: upload
 * bytes, strings or files, download to memory, text or files, check that a blob exists and list
 * blob names. The constructor parses the connection string into a service client and records
 * success in Initialised, which each operation checks before doing anything else. The four upload
 * methods and the tracked file download get the container through CreateContainerIfNotExists,
 * which creates the container once and caches its client. The other downloads, the existence check
 * and the listing build a container client from the name on each call and never create the
 * container. Exceptions raised inside each operation's try block come back as failed results
 * carrying the exception text; they are not thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Text;


using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using Yummy.Central;
using Yummy.Logging;
using Yummy.Types;

namespace GalviVan.Cloud
{
    /// <summary>
    /// Subclasses supply the container name, connection string and postfix, and implement
    /// UpdateConnectionsAsync.
    /// </summary>
    public abstract class AzureBlobClientBase
    {
        /// <summary>
        /// This is null when the connection string could not be parsed. Initialised is false in
        /// that case, and every operation returns before it reaches this client.
        /// </summary>
        protected BlobServiceClient blobClient;
        /// <summary>
        /// Set only after CreateIfNotExistsAsync succeeds. The methods that bypass
        /// CreateContainerIfNotExists never read it.
        /// </summary>
        protected BlobContainerClient blobContainer;
        /// <summary>
        /// Holds the lower-cased name passed to the constructor with the postfix appended as given,
        /// so the postfix keeps its casing.
        /// </summary>
        protected string containerName;

        protected string connectionString;

        public bool Initialised { get; protected set; }

        protected readonly ILoggerFacade logger;

        /// <summary>
        /// Works together with blobContainer to skip the service round trip after the first
        /// successful creation. A failed attempt leaves it false, so the next call tries again.
        /// </summary>
        protected bool containerExists = false;

        public abstract Task<ResultMessage> UpdateConnectionsAsync(Connections connections);

        /// <summary>
        /// The BlobServiceClient constructor throws on a malformed connection string. That
        /// exception is swallowed and only turns Initialised off, so construction still succeeds
        /// and callers learn of the problem from Initialised or from the failure messages. A null
        /// containerName throws from ToLower, which is outside the try. Example: containerName
        /// "Orders" with postfix "-dev" gives "orders-dev".
        /// </summary>
        public AzureBlobClientBase(string containerName, string connectionString, string postfix, ILoggerFacade logger)
        {
            try
            {
                blobClient = new BlobServiceClient(connectionString);
                this.connectionString = connectionString;
                Initialised = true;
            }
            catch
            {
                Initialised = false;
            }

            this.containerName = containerName.ToLower() + postfix;
            this.logger = logger;
        }

        /// <summary>
        /// Returns the cached client when the container is already known to exist. Otherwise it
        /// asks the service to create the container if it is missing, which is not an error when
        /// the container already exists, and caches the client. An exception becomes a failed
        /// result naming the cause and leaves the cache unset.
        /// </summary>
        protected async Task<ResultMessage<BlobContainerClient>> CreateContainerIfNotExists()
        {
            if (!Initialised)
            {
                return ResultMessage<BlobContainerClient>.Fail("Invalid Azure connection string, client can not operate");
            }

            if (containerExists && blobContainer != null)
            {
                return ResultMessage<BlobContainerClient>.Succeed(blobContainer);
            }

            var container = blobClient.GetBlobContainerClient(containerName);

            try
            {
                // Creates the container if it does not already exist.
                await container.CreateIfNotExistsAsync();

                blobContainer = container;
                containerExists = true;
                return ResultMessage.Succeed(blobContainer, "Container is fine");
            }
            catch (Exception e)
            {
                return ResultMessage<BlobContainerClient>.Fail($"Container creation failed: {e.Message}");
            }
        }

        /// <summary>
        /// Wraps the array in a MemoryStream and uploads it as a block blob once the container is
        /// ensured. An empty array fails with "Upload issue: Can not upload empty object" before
        /// any upload request. A null array fails through the same catch. When a token is given it
        /// is passed through, and cancellation gets its own message separate from other upload
        /// errors.
        /// </summary>
        public async Task<ResultMessage> UploadBlobAsync(string blobName, byte[] content, CancellationToken? cancellationToken = default)
        {
            if (!Initialised)
            {
                return ResultMessage.Fail("Invalid Azure connection string, client can not operate");
            }

            var conRes = await CreateContainerIfNotExists();

            if (!conRes.Success)
            {
                return ResultMessage.Fail("Container issues: " + conRes.Message);
            }

            var blockBlob = conRes.Result.GetBlockBlobClient(blobName);

            try
            {
                if (content.Length == 0)
                {
                    throw new Exception("Can not upload empty object");
                }

                var options = new BlobUploadOptions();

                using (var stream = new MemoryStream(content) { Position = 0 })
                {
                    if (cancellationToken.HasValue)
                    {
                        await blockBlob.UploadAsync(stream, options, cancellationToken.Value);
                    }
                    else
                    {
                        await blockBlob.UploadAsync(stream, options);
                    }
                }

                return ResultMessage.EmptySuccess;
            }
            catch (OperationCanceledException)
            {
                return ResultMessage.Fail("Operation was cancelled by the user");
            }
            catch (Exception ex)
            {
                return ResultMessage.Fail("Upload issue: " + ex.Message);
            }
        }

        /// <summary>
        /// Encodes the text as UTF-8 and uploads the bytes in the same way as UploadBlobAsync. The
        /// empty check counts characters, so any non-empty string is uploaded. Without a token, the
        /// method calls the overload that takes headers, metadata, conditions, a progress handler,
        /// an access tier and a token, all left at their defaults.
        /// </summary>
        public async Task<ResultMessage> UploadBlobAsStringAsync(string blobName, string content, CancellationToken? cancellationToken = default)
        {
            if (!Initialised)
            {
                return ResultMessage.Fail("Invalid Azure connection string, client can not operate");
            }

            var conRes = await CreateContainerIfNotExists();

            if (!conRes.Success)
            {
                return ResultMessage.Fail("Container issues: " + conRes.Message);
            }

            var blockBlob = conRes.Result.GetBlockBlobClient(blobName);

            try
            {
                if (content.Length == 0)
                {
                    throw new Exception("Can not upload empty object");
                }

                var byteArray = System.Text.Encoding.UTF8.GetBytes(content);

                using (var stream = new MemoryStream(byteArray))
                {

                    if (cancellationToken.HasValue)
                    {
                        await blockBlob.UploadAsync(stream, new BlobUploadOptions(), cancellationToken.Value);
                    }
                    else
                    {
                        await blockBlob.UploadAsync(stream, default(BlobHttpHeaders), default, default(BlobRequestConditions), default, default, default);
                    }
                }

                return ResultMessage.EmptySuccess;
            }
            catch (OperationCanceledException)
            {
                return ResultMessage.Fail("Operation was cancelled by the user");
            }
            catch (Exception ex)
            {
                return ResultMessage.Fail("Upload issue: " + ex.Message);
            }
        }

        /// <summary>
        /// Checks that the file exists and has a non-zero length before opening it, so those cases
        /// fail with "Upload issue: File doesn't exist" or "Upload issue: File is empty". The file
        /// is opened with FileMode.Open and that constructor's default read-write access, and it is
        /// closed when the upload finishes or throws.
        /// </summary>
        public virtual async Task<ResultMessage> UploadBlobFromFileAsync(string blobName, string filename, CancellationToken? cancellationToken = default)
        {
            if (!Initialised)
            {
                return ResultMessage.Fail("Invalid Azure connection string, client can not operate");
            }

            var conRes = await CreateContainerIfNotExists();

            if (!conRes.Success)
            {
                return ResultMessage.Fail("Container issues: " + conRes.Message);
            }

            var blockBlob = conRes.Result.GetBlockBlobClient(blobName);

            try
            {
                if (!File.Exists(filename))
                {
                    throw new Exception("File doesn't exist");
                }

                var fileInfo = new FileInfo(filename);
                if (fileInfo.Length == 0)
                {
                    throw new Exception("File is empty");
                }

                using (var fileStream = new FileStream(filename, FileMode.Open))
                {
                    if (cancellationToken.HasValue)
                    {
                        await blockBlob.UploadAsync(fileStream, new BlobUploadOptions(), cancellationToken.Value);

                    }
                    else
                    {
                        await blockBlob.UploadAsync(fileStream, default(BlobHttpHeaders), default, default, default, default, default);

                    }
                }

                return ResultMessage.EmptySuccess;
            }
            catch (OperationCanceledException)
            {
                return ResultMessage.Fail("Operation was cancelled by the user");
            }
            catch (Exception ex)
            {
                return ResultMessage.Fail("Upload issue: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the same file checks as UploadBlobFromFileAsync. Here, though, the file is opened
        /// read-only with FileShare.None, so other attempts to open it are refused during the
        /// upload. The library's transferred-byte count is turned into a whole percentage for
        /// progressHandler. Failures return the bare exception message with no prefix.
        /// </summary>
        public virtual async Task<ResultMessage> UploadBlobFromFileWithTrackingAsync(string blobName, string filename, Action<int> progressHandler, CancellationToken? cancellationToken = default)
        {
            if (!Initialised)
            {
                return ResultMessage.Fail("Invalid Azure connection string, client can not operate");
            }

            var conRes = await CreateContainerIfNotExists();

            if (!conRes.Success)
            {
                return ResultMessage.Fail("Container issues: " + conRes.Message);
            }

            var container = conRes.Result;

            try
            {
                if (!File.Exists(filename))
                {
                    throw new Exception("File doesn't exist");
                }

                var fileInfo = new FileInfo(filename);
                if (fileInfo.Length == 0)
                {
                    throw new Exception("File is empty");
                }

                var blockBlob = container.GetBlockBlobClient(blobName);

                using (var saveStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // Progress<long> posts each report to the synchronization context captured
                    // here, or to the thread pool if there is none. progressHandler can therefore
                    // run on another thread and even after the upload has returned. Example:
                    // 512,000 of 2,048,000 bytes gives 512,000 * 100.0 / 2,048,000 = 25.
                    var progress = new Progress<long>(bytesTransferred =>
                    {
                        progressHandler((int)(bytesTransferred * 100.0 / fileInfo.Length));
                    });

                    var uploadOptions = new BlobUploadOptions { ProgressHandler = progress };

                    if (cancellationToken.HasValue)
                    {
                        await blockBlob.UploadAsync(saveStream, uploadOptions, cancellationToken.Value);
                    }
                    else
                    {
                        await blockBlob.UploadAsync(saveStream, uploadOptions, default);
                    }
                }

                return ResultMessage.EmptySuccess;
            }
            catch (OperationCanceledException)
            {
                return ResultMessage.Fail("Operation has been cancelled by the user");
            }
            catch (Exception ex)
            {
                return ResultMessage.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Queries the blob through a container client built from the name, without creating the
        /// container. A service error becomes a failed result carrying its message.
        /// </summary>
        public async Task<ResultMessage<bool>> BlobExistsAsync(string blobName)
        {
            if (!Initialised)
            {
                return ResultMessage<bool>.Fail("Invalid Azure connection string, client can not operate");
            }

            var blockBlob = blobClient.GetBlobContainerClient(containerName).GetBlockBlobClient(blobName);

            try
            {
                var result = await blockBlob.ExistsAsync();
                return ResultMessage<bool>.Succeed(result.Value);
            }
            catch (Exception ex)
            {
                return ResultMessage<bool>.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Buffers the whole blob in memory and returns the bytes. The container is not created
        /// here, so a missing container or blob shows up as a failed result with the service
        /// message.
        /// </summary>
        public async Task<ResultMessage<byte[]>> DownloadBlobAsync(string blobName, CancellationToken? cancellationToken = default)
        {
            if (!Initialised)
            {
                return ResultMessage<byte[]>.Fail("Invalid Azure connection string, client can not operate");
            }

            var blockBlob = blobClient.GetBlobContainerClient(containerName).GetBlockBlobClient(blobName);

            try
            {
                byte[] byteArray;

                using (var memStream = new MemoryStream())
                {
                    if (cancellationToken.HasValue)
                    {
                        await blockBlob.DownloadToAsync(memStream, cancellationToken.Value);
                    }
                    else
                    {
                        await blockBlob.DownloadToAsync(memStream);
                    }

                    byteArray = memStream.ToArray();
                }

                return ResultMessage<byte[]>.Succeed(byteArray);
            }
            catch (OperationCanceledException)
            {
                return ResultMessage<byte[]>.Fail("Operation was cancelled by the user");
            }
            catch (Exception ex)
            {
                return ResultMessage<byte[]>.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Downloads the bytes as DownloadBlobAsync does and decodes them as UTF-8. Bytes that are
        /// not valid UTF-8 still give a success, because GetString substitutes replacement
        /// characters for them.
        /// </summary>
        public async Task<ResultMessage<string>> DownloadBlobAsTextAsync(string blobName, CancellationToken? cancellationToken = default)
        {
            if (!Initialised)
            {
                return ResultMessage<string>.Fail("Invalid Azure connection string, client can not operate");
            }

            var blockBlob = blobClient.GetBlobContainerClient(containerName).GetBlockBlobClient(blobName);

            try
            {
                using (var stream = new MemoryStream())
                {
                    if (cancellationToken.HasValue)
                    {
                        await blockBlob.DownloadToAsync(stream, cancellationToken.Value);
                    }
                    else
                    {
                        await blockBlob.DownloadToAsync(stream);
                    }

                    var val = Encoding.UTF8.GetString(stream.ToArray());
                    return ResultMessage<string>.Succeed(val);
                }

            }
            catch (OperationCanceledException)
            {
                return ResultMessage<string>.Fail("Operation was cancelled by the user");
            }
            catch (Exception ex)
            {
                return ResultMessage<string>.Fail(ex.Message);
            }
        }

        /// <summary>
        /// FileMode.Create creates the local file, or truncates an existing one, before the
        /// download starts. An existing file is therefore replaced, and if the download then fails
        /// the file keeps only what was written.
        /// </summary>
        public virtual async Task<ResultMessage> DownloadToFileAsync(string filename, string blobName, CancellationToken? cancellationToken = default)
        {
            if (!Initialised)
            {
                return ResultMessage.Fail("Invalid Azure connection string, client can not operate");
            }

            var blockBlob = blobClient.GetBlobContainerClient(containerName).GetBlockBlobClient(blobName);

            try
            {
                using (var fileStream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite))
                {
                    if (cancellationToken.HasValue)
                    {
                        await blockBlob.DownloadToAsync(fileStream, cancellationToken.Value);
                    }
                    else
                    {
                        await blockBlob.DownloadToAsync(fileStream);
                    }
                    return ResultMessage.EmptySuccess;
                }
            }
            catch (OperationCanceledException)
            {
                return ResultMessage.Fail("Operation was cancelled by the user");
            }
            catch (Exception ex)
            {
                return ResultMessage.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Downloads the blob in ranges of 1,024,000 bytes, appends each range to the local file,
        /// and reports progress before each range. A local file whose length equals the blob's is
        /// treated as complete and skipped without any progress call. A shorter existing file is
        /// resumed from its current length, because append mode starts writing at the end.
        /// Cancellation is checked only between ranges; the token is not passed to the range
        /// requests.
        /// </summary>
        public virtual async Task<ResultMessage> DownloadToFileWithTrackingAsync(string filename, string blobName, Action<int> progressHandler, CancellationToken? cancellationToken = default)
        {
            if (!Initialised)
            {
                return ResultMessage.Fail("Invalid Azure connection string, client can not operate");
            }

            var conRes = await CreateContainerIfNotExists();

            if (!conRes.Success)
            {
                return ResultMessage.Fail("Container issues: " + conRes.Message);
            }

            var container = conRes.Result;

            var downloaded = false;

            try
            {
                if (!await container.ExistsAsync(default))
                {
                    throw new Exception("Cloud container does not exist");
                }

                var blob = container.GetBlockBlobClient(blobName);

                if (!await blob.ExistsAsync(default))
                {
                    throw new Exception("File is not available");
                }

                // ContentLength is the blob's total size in bytes, and it drives both the
                // completion test and the percentages.
                var properties = await blob.GetPropertiesAsync();

                long offset = 0;
                long bufflength = 1024000;
                long length = properties.Value.ContentLength;

                var finfo = new FileInfo(filename);
                if (finfo.Exists && finfo.Length == length)
                {
                    downloaded = true;
                }

                while (!downloaded)
                {
                    if (cancellationToken.HasValue)
                    {
                        cancellationToken.Value.ThrowIfCancellationRequested();
                    }

                    // Uses the offset from the previous pass, so on the first pass offset is still
                    // 0 and a resumed download first reports 0.
                    var percent = (int)((offset * 100) / length);
                    progressHandler(percent);

                    using (var saveStream = new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.None))
                    {
                        // Append mode puts Position at the end of the file, so the next range
                        // starts where the local file stops.
                        offset = saveStream.Position;

                        // Trace with a 2,500,000-byte blob and no local file: ranges start at 0,
                        // 1,024,000 and 2,048,000; progress reports 0, 40 and 81; the last range
                        // returns the remaining 452,000 bytes.
                        var rng = new HttpRange(offset, bufflength);
                        var content = await blob.DownloadAsync(rng, null, false, default);

                        // Rewinds the returned content before copying when the stream supports
                        // seeking, so the whole chunk is written from its start.
                        if (content.Value.Content.CanSeek)
                        {
                            content.Value.Content.Seek(0, SeekOrigin.Begin);
                        }
                        await content.Value.Content.CopyToAsync(saveStream);

                        // Completion is judged from the end of the requested range, not from the
                        // bytes written. In the trace, 2,048,000 + 1,024,000 >= 2,500,000 ends the
                        // loop after the third range.
                        if (offset + bufflength >= length)
                        {
                            downloaded = true;
                        }
                    }
                }

                return ResultMessage.EmptySuccess;
            }
            catch (OperationCanceledException)
            {
                return ResultMessage.Fail("Operation has been cancelled by the user");
            }
            catch (Exception ex)
            {
                return ResultMessage.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Collects every blob name in the container without creating the container. Any exception,
        /// including a missing container, yields the single message "Couldn't obtain the list" and
        /// no partial names.
        /// </summary>
        public async Task<ResultMessage<List<string>>> ListAllRecordsAsync(bool useFlatListing = true)
        {
            if (!Initialised)
            {
                return ResultMessage<List<string>>.Fail("Invalid Azure connection string, client can not operate");
            }

            var blockBlobDirectory = blobClient.GetBlobContainerClient(containerName);

            var result = new List<string>();

            string continuationToken = null;
            try
            {
                do
                {
                    // AsPages walks the pages synchronously, starting from the given token. Each
                    // page's names are appended and its token is kept, and the outer loop starts
                    // again from that token while it differs from the empty string.
                    foreach (var blobPage in blockBlobDirectory.GetBlobs().AsPages(continuationToken))
                    {
                        foreach (var blobItem in blobPage.Values)
                        {
                            result.Add(blobItem.Name);
                        }
                        continuationToken = blobPage.ContinuationToken;
                        Console.WriteLine();
                    }
                } while (continuationToken != string.Empty);
            }
            catch
            {
                return ResultMessage<List<string>>.Fail("Couldn't obtain the list");
            }

            return ResultMessage<List<string>>.Succeed(result);
        }

    }
}
