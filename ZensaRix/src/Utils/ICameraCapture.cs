/*
 * Camera capture that yields an image either as bytes asynchronously or as a stream.
 */
using System.IO;

namespace ZensaRix.Utils;

public interface ICameraCapture
{
    Task<byte[]> GetImage();
    Stream GetImageStream();
}
