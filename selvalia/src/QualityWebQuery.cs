/*
 * Fetches pick-tray quality checks for a farm and day from a web API as JSON, and downloads tray
 * photos as byte arrays from blob storage. GetTrayPhoto uses the farm code as the blob container
 * name and hands off to DownloadBlobAsync. ApiUri and QaStorageConnection are read on every call,
 * so changes apply to the next request.
 */
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Specialized;
using selvalia.PickTrays;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace selvalia
{
  public class QualityWebQuery
  {
    /// <summary>
    /// Address of the quality web API; the caller may point it elsewhere.
    /// </summary>
    public Uri ApiUri { get; set; } = new Uri("https://quality-api.example");

    /// <summary>
    /// Connection string of the blob storage holding the tray photos; the caller may point it elsewhere.
    /// </summary>
    public string QaStorageConnection { get; set; } = "DefaultEndpointsProtocol=https;AccountName=<storage-account-name>;AccountKey=<storage-account-key>;EndpointSuffix=core.windows.net";

    public async Task<IEnumerable<PickTrayCheck>> GetPickTrayChecks(string farmCode, DateTime day)
    {
      // Each call builds its own HttpClient from ApiUri and disposes it on return.
      using var client = new HttpClient { BaseAddress = ApiUri };
      client.DefaultRequestHeaders.Add("Authorisation", "<api-key>");
      // The day is formatted as yyyy-MM-dd, so its time part is dropped from the request path.
      var result = await client.GetStringAsync($"quality/picktray/{farmCode}/{day:yyyy-MM-dd}");
      // Web defaults match JSON properties case-insensitively and expect camelCase names.
      return JsonSerializer.Deserialize<IEnumerable<PickTrayCheck>>(result, new JsonSerializerOptions(JsonSerializerDefaults.Web));
    }

    public Task<byte[]> GetTrayPhoto(string farmCode, string path, CancellationToken? cancellationToken = default) =>
      DownloadBlobAsync(farmCode, path, cancellationToken);

    public async Task<byte[]> DownloadBlobAsync(string containerName, string path, CancellationToken? cancellationToken = default)
    {
      var service = new BlobServiceClient(QaStorageConnection);
      var container = service.GetBlobContainerClient(containerName);
      var blob = container.GetBlockBlobClient(path);
      try
      {
        // A missing blob and a failed existence check both return null, so callers cannot tell
        // them apart.
        if (!await blob.ExistsAsync()) return null;
      }
      catch (Exception)
      {
        return null;
      }

      try
      {
        using var memStream = new MemoryStream();
        // The token reaches the download only when the caller supplied one.
        if (cancellationToken.HasValue)
          await blob.DownloadToAsync(memStream, cancellationToken.Value);
        else
          await blob.DownloadToAsync(memStream);
        // ToArray copies the buffered bytes out before the stream is disposed.
        return memStream.ToArray();
      }
      catch (OperationCanceledException)
      {
        return null;
      }
      catch (Exception)
      {
        return null;
      }
    }
  }
}
