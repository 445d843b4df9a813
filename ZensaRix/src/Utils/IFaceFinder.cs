/*
 * Maps the bytes of one image to the bytes of a face image, synchronously.
 */
namespace ZensaRix.Utils;

public interface IFaceFinder
{
    byte[] GetFaceImage(byte[] image);
}
