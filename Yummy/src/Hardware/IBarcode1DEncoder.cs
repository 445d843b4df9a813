/*
 * Extends scan encoding with start and stop framing and a display font name.
 */
namespace Yummy.Hardware;

public interface IBarcode1DEncoder:IScanEncoder
{
    string EncodeWithStartAndStop(Scancode barcode);

    string DisplayFont { get; }
}
