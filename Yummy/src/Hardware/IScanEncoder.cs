/*
 * Declares encoding a Scancode into its string form for barcodes.
 */
namespace Yummy.Hardware;

public interface IScanEncoder
{
    string Encode(Scancode barcode);
}
