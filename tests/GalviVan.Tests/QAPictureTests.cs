/*
 * Both tests share one blob emulator through the class fixture. Each writes a photo to its own
 * temp folder, uploads it for farm farmx and reads it back: the first through the quality screen's
 * query, the second through the uploader's tracked download to a file.
 */
using GalviVan.QAPictures;
using selvalia;
using Yummy.Logging;

namespace GalviVan.Tests;

/// <summary>
/// A QA tray photo uploaded by the picking station and read back by the quality screen's query,
/// both against the blob storage emulator.
/// </summary>
public class QAPictureTests(AzuriteFixture azurite) : IClassFixture<AzuriteFixture>
{
    [Fact]
    public async Task TrayPhoto_UploadedByStation_IsReadBackByQualityQuery()
    {
        var folder = Directory.CreateTempSubdirectory("qa").FullName;
        try
        {
            var photo = Path.Combine(folder, "tray-17.jpg");
            byte[] bytes = [0xFF, 0xD8, 1, 2, 3, 4, 5, 0xFF, 0xD9];
            await File.WriteAllBytesAsync(photo, bytes);

            var uploader = new QAPicturesUploader(azurite.ConnectionString, "farmx", new EmptyLogger());
            var upload = await uploader.UploadQAPicture(photo, new DateTime(2024, 3, 3));
            Assert.True(upload.Success, upload.Message);
            // The blob name is the upload date as year/month/day folders, followed by the file
            // name.
            Assert.Equal("2024/03/03/tray-17.jpg", upload.Result);

            var quality = new QualityWebQuery { QaStorageConnection = azurite.ConnectionString };
            Assert.Equal(bytes, await quality.GetTrayPhoto("farmx", upload.Result));
            // A photo that is not there reads as null, not as an error.
            Assert.Null(await quality.GetTrayPhoto("farmx", "2024/03/03/none.jpg"));
        }
        finally
        {
            // Runs even when an assertion fails, so temp folders do not pile up.
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public async Task TrayPhoto_DownloadedInChunksWithTracking_IsWrittenWholeToTheFile()
    {
        var folder = Directory.CreateTempSubdirectory("qa").FullName;
        try
        {
            var photo = Path.Combine(folder, "tray-18.jpg");
            var bytes = new byte[1_500_000];
            // A fixed seed gives the same content on every run.
            new Random(18).NextBytes(bytes);
            await File.WriteAllBytesAsync(photo, bytes);
            var uploader = new QAPicturesUploader(azurite.ConnectionString, "farmx", new EmptyLogger());
            var upload = await uploader.UploadQAPicture(photo, new DateTime(2024, 3, 4));
            Assert.True(upload.Success, upload.Message);

            var copy = Path.Combine(folder, "copy.jpg");
            // The progress callback is ignored; only the written file is checked.
            var download = await uploader.DownloadToFileWithTrackingAsync(copy, upload.Result, _ => { });

            Assert.True(download.Success, download.Message);
            // Comparing every byte shows the pieces were written whole and in order.
            Assert.Equal(bytes, await File.ReadAllBytesAsync(copy));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
