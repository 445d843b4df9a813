// Stand-in for Imageflow.Fluent (Imageflow.Net is native and not served here): decode, crop, constrain
// and encode, done with WPF imaging. Only the members ZensaRix calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Imageflow.Fluent
{
    public enum ConstraintMode { Fit, Aspect_Crop }

    public class Constraint
    {
        public Constraint(ConstraintMode mode, uint? w, uint? h) { Mode = mode; W = w; H = h; }
        public ConstraintMode Mode { get; }
        public uint? W { get; }
        public uint? H { get; }
    }

    public interface IEncoderPreset { BitmapEncoder Create(); }

    public class MozJpegEncoder : IEncoderPreset
    {
        private readonly int quality;
        /// <summary>
        /// This stub ignores the progressive flag and encodes with WPF's JPEG encoder. Imageflow's
        /// MozJpegEncoder writes a progressive JPEG when the flag is true.
        /// </summary>
        public MozJpegEncoder(int quality, bool progressive = false) { this.quality = quality; }
        public BitmapEncoder Create() => new JpegBitmapEncoder { QualityLevel = Math.Clamp(quality, 1, 100) };
    }

    public class LodePngEncoder : IEncoderPreset
    {
        public BitmapEncoder Create() => new PngBitmapEncoder();
    }

    public class BytesSource
    {
        private readonly byte[] bytes;
        public BytesSource(byte[] bytes) { this.bytes = bytes; }
        public byte[] GetBytes() => bytes;
    }

    public class ImageInfo
    {
        public long ImageWidth { get; init; }
        public long ImageHeight { get; init; }
        public string PreferredMimeType { get; init; }
    }

    /// <summary>
    /// One job: a decoded input and the encoded outputs built from it. Outputs are numbered from 1
    /// in the order their EncodeToBytes is called (the input is 0).
    /// </summary>
    public class ImageJob : IDisposable
    {
        internal byte[] Input;
        internal readonly List<(Func<BitmapSource, BitmapSource> steps, IEncoderPreset encoder)> Outputs = new();

        public BuildNode Decode(byte[] bytes)
        {
            Input = bytes;
            return new BuildNode(this, s => s);
        }

        public static Task<ImageInfo> GetImageInfo(BytesSource source)
        {
            var bytes = source.GetBytes();
            var frame = Load(bytes);
            return Task.FromResult(new ImageInfo { ImageWidth = frame.PixelWidth, ImageHeight = frame.PixelHeight, PreferredMimeType = MimeOf(bytes) });
        }

        internal static BitmapSource Load(byte[] bytes)
        {
            var frame = BitmapFrame.Create(new MemoryStream(bytes), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            frame.Freeze();
            return frame;
        }

        /// <summary>
        /// Only PNG and JPEG are recognised here, and any other input reports
        /// application/octet-stream. Imageflow names other formats too, such as GIF and WebP.
        /// </summary>
        private static string MimeOf(byte[] b)
        {
            if (b.Length > 3 && b[0] == 0x89 && b[1] == 0x50 && b[2] == 0x4E && b[3] == 0x47) return "image/png";
            if (b.Length > 2 && b[0] == 0xFF && b[1] == 0xD8) return "image/jpeg";
            return "application/octet-stream";
        }

        /// <summary>
        /// Dispose does nothing in this stub, while Imageflow's ImageJob frees its native job
        /// context.
        /// </summary>
        public void Dispose() { }
    }

    public class BuildNode
    {
        private readonly ImageJob job;
        private readonly Func<BitmapSource, BitmapSource> steps;

        internal BuildNode(ImageJob job, Func<BitmapSource, BitmapSource> steps) { this.job = job; this.steps = steps; }

        private BuildNode Then(Func<BitmapSource, BitmapSource> next) => new BuildNode(job, s => next(steps(s)));

        /// <summary>Crop by corner coordinates (x1, y1) to (x2, y2).</summary>
        public BuildNode Crop(int x1, int y1, int x2, int y2) =>
            Then(s => new CroppedBitmap(s, new Int32Rect(x1, y1, Math.Max(1, x2 - x1), Math.Max(1, y2 - y1))));

        /// <summary>Shrinks (never enlarges) to fit within the given width and/or height.</summary>
        public BuildNode ConstrainWithin(uint? w, uint? h) => Then(s => Scale(s, Math.Min(1.0, Ratio(s, w, h))));

        public BuildNode Constrain(Constraint c) => Then(s =>
        {
            if (c.Mode == ConstraintMode.Fit)
                return Scale(s, Ratio(s, c.W, c.H));
            // Aspect_Crop: crop the centre to the box's aspect ratio, then scale to the box.
            double aspect = (double)c.W.Value / c.H.Value;
            int cw = s.PixelWidth, ch = s.PixelHeight;
            if ((double)cw / ch > aspect) cw = (int)Math.Round(ch * aspect); else ch = (int)Math.Round(cw / aspect);
            var cropped = new CroppedBitmap(s, new Int32Rect((s.PixelWidth - cw) / 2, (s.PixelHeight - ch) / 2, cw, ch));
            return Scale(cropped, (double)c.H.Value / ch);
        });

        /// <summary>Adds the outputs the branch makes from this point; the chain goes on unchanged.</summary>
        public BuildNode Branch(Func<BuildNode, BuildEndPoint> branch)
        {
            branch(this);
            return this;
        }

        public BuildEndPoint EncodeToBytes(IEncoderPreset encoder)
        {
            job.Outputs.Add((steps, encoder));
            return new BuildEndPoint(job);
        }

        private static double Ratio(BitmapSource s, uint? w, uint? h)
        {
            double rw = w.HasValue ? (double)w.Value / s.PixelWidth : double.MaxValue;
            double rh = h.HasValue ? (double)h.Value / s.PixelHeight : double.MaxValue;
            var r = Math.Min(rw, rh);
            return r == double.MaxValue ? 1.0 : r;
        }

        private static BitmapSource Scale(BitmapSource s, double ratio) =>
            ratio == 1.0 ? s : new TransformedBitmap(s, new ScaleTransform(ratio, ratio));
    }

    public class BuildEndPoint
    {
        private readonly ImageJob job;
        internal BuildEndPoint(ImageJob job) { this.job = job; }
        public FinishJobBuilder Finish() => new FinishJobBuilder(job);
    }

    public class FinishJobBuilder
    {
        private readonly ImageJob job;
        internal FinishJobBuilder(ImageJob job) { this.job = job; }

        public Task<BuildJobResult> InProcessAsync() => Task.Run(() =>
        {
            var input = ImageJob.Load(job.Input);
            var results = job.Outputs.Select((o, i) =>
            {
                var image = o.steps(input);
                var encoder = o.encoder.Create();
                encoder.Frames.Add(BitmapFrame.Create(image));
                using var ms = new MemoryStream();
                encoder.Save(ms);
                return new BuildEncodeResult(i + 1, image.PixelWidth, image.PixelHeight, ms.ToArray());
            }).ToList();
            return new BuildJobResult(results);
        });
    }

    public class BuildEncodeResult
    {
        private readonly byte[] bytes;
        internal BuildEncodeResult(int ioId, int width, int height, byte[] bytes) { IoId = ioId; Width = width; Height = height; this.bytes = bytes; }
        public int IoId { get; }
        public int Width { get; }
        public int Height { get; }
        public ArraySegment<byte>? TryGetBytes() => new ArraySegment<byte>(bytes);
    }

    public class BuildJobResult
    {
        private readonly List<BuildEncodeResult> results;
        internal BuildJobResult(List<BuildEncodeResult> results) { this.results = results; }
        public BuildEncodeResult First => results.FirstOrDefault();
        public BuildEncodeResult TryGet(int ioId) => results.FirstOrDefault(r => r.IoId == ioId);
    }
}
