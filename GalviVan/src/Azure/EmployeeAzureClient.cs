/*
 * Stores and fetches employee images as blobs named by the employee id followed by a per-size
 * suffix from ImageSizeUtils.ImageSizePostfix, so an upload, download or lookup for the same id
 * and ImageSize always reaches the same blob. GetFace and GetPhoto each check two sizes at the
 * same time and download the preferred size if it exists, falling back to the other. Upload
 * requests also arrive as messages through ConsumeAsync, which can hold back HD images depending
 * on app config. UpdateConnectionsAsync replaces the blob service client when the storage
 * connection string changes.
 */
using Nito.AsyncEx;
using System;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Yummy.App;
using Yummy.Central;
using GalviVan.Cloud;
using Yummy.Employees;
using Yummy.Logging;
using Yummy.Serialisation;
using Yummy.Types;
using Azure.Storage.Blobs;
namespace GalviVan.Azure
{
    public class EmployeeAzureClient : AzureBlobClientBase, IEmployeeImageQuery,
        IAsyncMessageConsumer<UploadEmployeePhotoOperation>
    {
        /// <summary>
        /// Read on every consumed upload message, so a change to the "badInternet" setting applies
        /// to later messages without rebuilding the client.
        /// </summary>
        IAppConfig localConfig;

        public EmployeeAzureClient(string organisationCode, string connectionString,
                ILoggerFacade logger, IAppConfig appConfig)
            : base(organisationCode, connectionString, string.Empty, logger)
        {
            localConfig = appConfig;
        }

        public async Task<ResultMessage<byte[]>> GetFace(int employeeId)
        {
            try
            {
                // Both existence checks start before either is awaited, so they run together. The
                // face image wins, and the ID card image is used only when the face check fails or
                // finds nothing. For employee 42, each name is "42" followed by that size's
                // suffix.
                var blobNameFace = $"{employeeId}{ImageSizeUtils.ImageSizePostfix[ImageSize.Face]}";
                var blobNameIdCard = $"{employeeId}{ImageSizeUtils.ImageSizePostfix[ImageSize.IDCard]}";
                var faceExistsTask = BlobExistsAsync(blobNameFace);
                var idcardExistsTask = BlobExistsAsync(blobNameIdCard);

                if ((await faceExistsTask) is ResultMessage<bool> face && face.Success && face.Result)
                    return await DownloadBlobAsync(blobNameFace);
                if ((await idcardExistsTask) is ResultMessage<bool> id && id.Success && id.Result)
                    return await DownloadBlobAsync(blobNameIdCard);

                return ResultMessage<byte[]>.Fail("not found");
            }
            catch (Exception e)
            {
                // An exception from a check or a download becomes a failure that carries its
                // message and an empty byte array rather than null.
                return new(false, e.Message, new byte[0]);
            }
        }

        public async Task<ResultMessage<byte[]>> GetPhoto(int employeeId)
        {
            try
            {
                var blobNameHD = $"{employeeId}{ImageSizeUtils.ImageSizePostfix[ImageSize.HD]}";
                var blobNameThumbnail = $"{employeeId}{ImageSizeUtils.ImageSizePostfix[ImageSize.Thumbnail]}";
                var hdExistsTask = BlobExistsAsync(blobNameHD);
                var thumbExistsTask = BlobExistsAsync(blobNameThumbnail);

                if ((await hdExistsTask) is ResultMessage<bool> hd && hd.Success && hd.Result)
                    return await DownloadBlobAsync(blobNameHD);
                if ((await thumbExistsTask) is ResultMessage<bool> thumb && thumb.Success && thumb.Result)
                    return await DownloadBlobAsync(blobNameThumbnail);

                return ResultMessage<byte[]>.Fail("not found");
            }
            catch (Exception e)
            {
                return new(false, e.Message, new byte[0]);
            }
        }

        public async Task<ResultMessage> UploadPhoto(string pathToImage, int employeeId, ImageSize size)
        {
            try
            {
                // The name is built the same way as in DownloadPhoto, so an image uploaded at a
                // given size is read back by DownloadPhoto with that same size.
                var blobName = employeeId.ToString() + ImageSizeUtils.ImageSizePostfix[size];
                return await UploadBlobFromFileAsync(blobName, pathToImage);
            }
            catch (Exception e)
            {
                return ResultMessage.Fail("Image upload issue: " + e.Message);
            }
        }

        public async Task<ResultMessage> UploadPhoto(byte[] image, int employeeId, ImageSize size)
        {
            try
            {
                var blobName = employeeId.ToString() + ImageSizeUtils.ImageSizePostfix[size];
                return await UploadBlobAsync(blobName, image);
            }
            catch (Exception e)
            {
                return ResultMessage.Fail("Image upload issue: " + e.Message);
            }
        }

        public async Task<ResultMessage<byte[]>> DownloadPhoto(int employeeId, ImageSize size)
        {
            try
            {
                var blobName = $"{employeeId}{ImageSizeUtils.ImageSizePostfix[size]}";
                return await DownloadBlobAsync(blobName);
            }
            catch (Exception e)
            {
                return new(false, e.Message, new byte[0]);
            }
        }

        public async Task ConsumeAsync(IEnvelope<UploadEmployeePhotoOperation> message)
        {
            UploadEmployeePhotoOperation op = message.TBody;
            var cfg = localConfig.GetBoolean("badInternet");
            // HD uploads are skipped only when the setting exists and is true; a missing setting
            // (null) lets them through, and other sizes are always uploaded. UploadPhoto reports
            // failures as a result rather than an exception, so this consumer completes either
            // way.
            if (op.Size == ImageSize.HD && cfg is not null && cfg == true)
                return;
            await UploadPhoto(op.Blob, op.EmployeeId, op.Size);
        }

        public override async Task<ResultMessage> UpdateConnectionsAsync(Connections connections)
        {
            var connectionstr = connections.AzurePhotoBlobStorage;
            // An unchanged connection string keeps the current client and reports success without
            // doing anything else.
            if (connectionstr == this.connectionString)
                return ResultMessage.EmptySuccess;

            try
            {
                // The new client is built before any field changes, so if the connection string is
                // rejected, the catch leaves the old client, container and string in place.
                var client = new BlobServiceClient(connectionstr);
                this.connectionString = connectionstr;
                this.blobClient = client;
                // Reset so that a container reference obtained from the old client is not kept
                // alongside the new one.
                this.blobContainer = default;
                if (!this.Initialised)
                    this.Initialised = true;
            }
            catch (Exception e)
            {
                logger.Error("Error creating new Employee pictures blob client, staying at the current one");
                logger.Error(e);
                return ResultMessage.Fail(e.Message);
            }

            return ResultMessage.EmptySuccess;

        }
    }
}
