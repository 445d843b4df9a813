/*
 * Extends scan encoding with rendering a Scancode to image bytes.
 */
namespace Yummy.Hardware;

public interface IBarcode2DEncoder : IScanEncoder
{
    byte[] EncodeToImage(Scancode barcode);
}
