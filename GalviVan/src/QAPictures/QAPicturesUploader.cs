/*
 * Uploads QA photo files to Azure Blob Storage in folders by date and returns the blob path. It
 * can swap to a new storage connection at runtime.
 */
using Azure.Storage.Blobs;
using System;
using System.IO;
using System.Threading.Tasks;
using Yummy.Central;
using GalviVan.Cloud;
using Yummy.Logging;
using Yummy.Types;

namespace GalviVan.QAPictures
{
    public class QAPicturesUploader : AzureBlobClientBase
    {
        /// <summary>
        /// The base takes the organisation code first, then the connection string, then an empty
        /// string.
        /// </summary>
        public QAPicturesUploader(string connectionString, string organisationCode, ILoggerFacade logger) : base(organisationCode, connectionString, string.Empty, logger)
        {
        }

        public async Task<ResultMessage<string>> UploadQAPicture(string filePath, DateTime timestamp)
        {
            try
            {
                // The path must be absolute; a relative path makes this throw, and the catch
                // returns the error as a failure.
                var uri = new Uri(filePath);

                if (uri.IsFile)
                {
                    var filename = Path.GetFileName(uri.LocalPath);
                    // A photo taken on day 5 of month 3 of year Y uploads as Y/03/05/name.jpg
                    // under the container.
                    var containerStructure = $"{timestamp.Year}/{timestamp.ToString("MM")}/{timestamp.ToString("dd")}/{filename}";
                    var uploadResult = await UploadBlobFromFileAsync(containerStructure, filePath);
                    if (!uploadResult.Success)
                    {
                        return ResultMessage<string>.Fail($"Upload failed for the following file: {filename}. Please try again later.");
                    }
                    // Returns the relative blob name built above, not a full URL.
                    return ResultMessage<string>.Succeed(containerStructure ?? "");
                }
                else
                {
                    return ResultMessage<string>.Fail("File not found");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return ResultMessage<string>.Fail(ex.Message);
            }
        }

        public override async Task<ResultMessage> UpdateConnectionsAsync(Connections connections)
        {
            var updatedConnectionString = connections.AzureQABlobStorage;
            // An unchanged connection string returns early, so the current client is kept.
            if (updatedConnectionString == connectionString) { return ResultMessage.EmptySuccess; }

            try
            {
                // The new client is built before any field changes, so if building it throws, the
                // old client and connection string stay in use.
                var updatedBlobClient = new BlobServiceClient(updatedConnectionString);
                connectionString = updatedConnectionString;
                blobClient = updatedBlobClient;
                // Cleared so a container from the old client is not reused with the new one.
                blobContainer = null;
                if (!Initialised)
                {
                    Initialised = true;
                }
            }
            catch (Exception ex)
            {
                // This leaves the previous client in place and returns the failure message to the
                // caller.
                logger.Error("Error creating new DiagnosticsAzureBlobClient, staying at the current one");
                logger.Error(ex);
                return ResultMessage.Fail(ex.Message);
            }
            return ResultMessage.EmptySuccess;
        }
    }
}
