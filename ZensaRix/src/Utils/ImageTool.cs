/*
 * Converts images between in-memory forms. Windows Runtime SoftwareBitmap snapshots are encoded to
 * JPEG, PNG or BMP through an InMemoryRandomAccessStream and read back as bytes or as a WPF
 * BitmapImage. Raw photo bytes are resized and re-encoded with Imageflow jobs.
 * GenerateEmployeePicBytes turns one photo into full-HD, HD and face-sized JPEGs, optionally
 * starting the face image from a region picked by an IFaceFinder. Target sizes come from
 * ImageSizeUtils.ImageDimensionsTable, and each Imageflow result is read back by the output id of
 * its encoder.
 */
using Imageflow.Fluent;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Windows.Storage.Streams;
using Yummy.Types;
using Windows.Graphics.Imaging;
using BitmapEncoder = Windows.Graphics.Imaging.BitmapEncoder;

namespace ZensaRix.Utils
{
 
    public class ImageTool
    {
 
        public static async Task< byte[]> CopyToJpegByteArray(SoftwareBitmap snap)
        {
     
            BitmapPropertySet propertyValue = new BitmapPropertySet();
            // The WinRT JPEG quality is a Single from 0 to 1, so 0.8 asks for 80 percent quality.
            BitmapTypedValue value = new BitmapTypedValue(0.8, Windows.Foundation.PropertyType.Single);
            propertyValue.Add("ImageQuality", value);

            using var stream = new InMemoryRandomAccessStream();

            var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.JpegEncoderId, stream, propertyValue);

            encoder.SetSoftwareBitmap(snap);
            await encoder.FlushAsync();

            // But there's no direct way to get it back out to an array because
            // InMemoryRandomAccessStream has no way to get back to the underlying memory.
            // Reading back from stream to new array.
            var imageBytes = new byte[(int)stream.Size];
            // Flushing leaves the position at the end of the stream, so it must be rewound or the
            // read would return nothing.
            stream.Seek(0);
            
            await stream.ReadAsync(imageBytes.AsBuffer(), (uint)stream.Size, InputStreamOptions.None);
            return imageBytes;
        }

        /// <summary>
        /// Uses the same encode-and-read-back path as CopyToJpegByteArray, but with PNG, which
        /// keeps every pixel.
        /// </summary>
        public static async Task< byte[]> CopyToLosslessByteArray(SoftwareBitmap snap)
        {

            using var stream = new InMemoryRandomAccessStream();

            var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, stream);

            encoder.SetSoftwareBitmap(snap);
            await encoder.FlushAsync();

            // But there's no direct way to get it back out to an array because
            // InMemoryRandomAccessStream has no way to get back to the underlying memory.
            // Reading back from stream to new array.
            var imageBytes = new byte[(int)stream.Size];
            stream.Seek(0);

            await stream.ReadAsync(imageBytes.AsBuffer(), (uint)stream.Size, InputStreamOptions.None);
            return imageBytes;
        }



        public static async Task<BitmapImage> CopyToBitmapImage(SoftwareBitmap snap,uint? width, uint? height)
    {



        using (var stream = new InMemoryRandomAccessStream())
        {
            var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.BmpEncoderId, stream);
            encoder.SetSoftwareBitmap(snap);

           
            // Each scaled dimension is applied only when given, and the BMP is encoded at that
            // size before WPF decodes it again.
            if(width.HasValue)
                encoder.BitmapTransform.ScaledWidth = width.Value;

            if (height.HasValue)
                encoder.BitmapTransform.ScaledHeight = height.Value;
            

            await encoder.FlushAsync();

            // But there's no direct way to get it back out to an array because
            // InMemoryRandomAccessStream has no way to get back to the underlying memory.
            // Reading back from stream to new array.

            var imageBytes = new byte[(int)stream.Size];

            stream.Seek(0);
            await stream.ReadAsync(imageBytes.AsBuffer(), (uint)stream.Size, InputStreamOptions.None);
            using (var memoryStream = new MemoryStream(imageBytes))
            {
                var bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.StreamSource = memoryStream;
                // Decode sizes must be set between BeginInit and EndInit, because BitmapImage
                // accepts these properties only during initialisation.
                if (width.HasValue)
                    bmp.DecodePixelWidth = (int)width.Value;

                if (height.HasValue)
                    bmp.DecodePixelHeight = (int)height.Value;

                // OnLoad decodes the whole image during EndInit, so the returned bitmap stays
                // usable after the using block disposes memoryStream.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.EndInit();
                return bmp;
            }
        }
    }




    /// <summary>
    /// Decodes bytes already in memory the same way CopyToBitmapImage ends. If only one of width or
    /// height is given, WPF scales the other to keep the aspect ratio.
    /// </summary>
    public static BitmapImage MakeBitmap(byte[] photo, int? width = null, int? height = null)
    {
        using (var memoryStream = new MemoryStream(photo))
        {
            var bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.StreamSource = memoryStream;
            if (width.HasValue)
                bmp.DecodePixelWidth = width.Value;

            if (height.HasValue)
                bmp.DecodePixelHeight = height.Value;

            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.EndInit();
            return bmp;
        }

        
    }

        /// <summary>
        /// Copies from the start of StreamSource, so the bitmap must carry a stream that is still
        /// open and seekable when this runs.
        /// </summary>
        public static byte[] GetBytes(BitmapImage bitmap)
        {
            byte[] ImageBytes;

            using (var stream = new MemoryStream())
            {
                
                bitmap.StreamSource.Seek(0, SeekOrigin.Begin);

                bitmap.StreamSource.CopyTo(stream);
                stream.Seek(0, SeekOrigin.Begin);
                ImageBytes = new byte[stream.Length];
                stream.Read(ImageBytes, 0, (int)stream.Length);

            }

            return ImageBytes;
        }


        public static async Task<(byte[],byte[],byte[])> GenerateEmployeePicBytes(byte[] photo, IFaceFinder faceFinder)
        {


             // Only the heights from these entries drive the resizing below, and widths follow
             // from each image's aspect ratio.
             var (retainedWidth, retainedHeight) = ImageSizeUtils.ImageDimensionsTable[ImageSize.FHD];
            var (hdWidth, hdHeight) = ImageSizeUtils.ImageDimensionsTable[ImageSize.HD];
            var (faceWidth, faceHeight) = ImageSizeUtils.ImageDimensionsTable[ImageSize.Face];

            byte[] fhdBytes;
            byte[] hdBytes;
            using (var job = new ImageJob())
            {
                // One decode feeds two encoders. The image is fitted to the FHD height, then a
                // branch shrinks that copy within the HD height and encodes it as JPEG quality 75.
                // The main chain encodes the FHD-fitted image at the same quality.
                var results = await job.Decode(photo)
                    .Constrain(new Constraint(ConstraintMode.Fit, null, (uint)retainedHeight))
                    .Branch(im => im.ConstrainWithin(null, (uint)hdHeight)
                    .EncodeToBytes(new MozJpegEncoder(75)))
                .EncodeToBytes(new MozJpegEncoder(75))
                    .Finish().InProcessAsync();
                // Output ids follow the order in which the encoders were added, with the decoder
                // as 0, so 1 is the branch's HD JPEG and 2 the FHD JPEG.
                hdBytes = results.TryGet(1).TryGetBytes().Value.ToArray();

                fhdBytes = results.TryGet(2).TryGetBytes().Value.ToArray();

  
            }

            // Without a face finder, the HD JPEG becomes the source for the face image. Otherwise
            // the finder's result for the original photo is used.
            var billBytes = faceFinder == null ? hdBytes : faceFinder!.GetFaceImage(photo);
            using (var job = new ImageJob())
            {
                // Aspect_Crop trims the source to the proportions given by the face width and
                // height before it is encoded at quality 75.
                var results = await job.Decode(billBytes)
                    .Constrain(new Constraint(ConstraintMode.Aspect_Crop, (uint)faceWidth, (uint)faceHeight))
                    .EncodeToBytes(new MozJpegEncoder(75))
                    .Finish().InProcessAsync();
                var faceBytes = results.TryGet(1).TryGetBytes().Value.ToArray();
                return (fhdBytes, hdBytes, faceBytes);
            }
        }



        /// <summary>
        /// Scales the photo down to at most the HD height, keeping its aspect ratio and not
        /// enlarging smaller images. It encodes the result as PNG so no JPEG loss is added.
        /// </summary>
        public static async Task<byte[]> GenerateHDPhotoBytesLossless(byte[] photo)
        {
            byte[] HDbytes;

            var (hdWidth, hdHeight) = ImageSizeUtils.ImageDimensionsTable[ImageSize.HD];



            using (var job = new ImageJob())
            {
                var results = await job.Decode(photo)
                .ConstrainWithin(null, (uint)hdHeight)
                 .EncodeToBytes(new  LodePngEncoder())
                    .Finish().InProcessAsync();
                HDbytes = results.TryGet(1).TryGetBytes().Value.ToArray();

                

            }



            return HDbytes;
        }


        /// <summary>
        /// Bounds the photo by the face-size height without cropping and encodes it as JPEG quality
        /// 80.
        /// </summary>
        public static async Task<byte[]> GenerateFaceBytes(byte[] photo)
        {
            byte[] bytes;

            var (hdWidth, hdHeight) = ImageSizeUtils.ImageDimensionsTable[ImageSize.Face];



            using (var job = new ImageJob())
            {
                var results = await job.Decode(photo)
                    .ConstrainWithin(null, (uint)hdHeight)
                    .EncodeToBytes(new MozJpegEncoder(80))

                    .Finish().InProcessAsync();
                bytes = results.TryGet(1).TryGetBytes().Value.ToArray();



            }



            return   bytes;
        }





    }
}
