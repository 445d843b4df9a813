namespace Yummy.Hardware;

/// <summary>
/// The text of a barcode together with what kind of code it is.
/// </summary>
public class Scancode
{
    public Scancode(BarcodeType type, string inputString)
    {
        Type = type;
        Value = inputString;
    }

    public BarcodeType Type { get; }
    public string Value { get; }

    public override string ToString() => Value;
}
