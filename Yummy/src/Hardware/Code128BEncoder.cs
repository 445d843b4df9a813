namespace Yummy.Hardware;

/// <summary>
/// Code 128, code set B, written for a Code 128 font: symbol values 0-94 are the characters
/// 32-126 and values 95-106 are the characters 195-206 (Start B = 'Ì', Stop = 'Î').
/// </summary>
public class Code128BEncoder : IBarcode1DEncoder
{
    private const int StartB = 104;
    private const int Stop = 106;

    public string DisplayFont => "Libre Barcode 128";

    /// <summary>
    /// The data symbols only: in code set B each printable ASCII character is its own symbol.
    /// </summary>
    public string Encode(Scancode barcode)
    {
        foreach (var c in barcode.Value)
            if (c < 32 || c > 126)
                throw new ArgumentException($"'{c}' is not in Code 128 set B", nameof(barcode));
        return barcode.Value.Replace(' ', Symbol(0));
    }

    /// <summary>
    /// Start B, the data, the check symbol ((104 + sum of position * value) mod 103) and Stop.
    /// </summary>
    public string EncodeWithStartAndStop(Scancode barcode)
    {
        var data = Encode(barcode);
        var sum = StartB;
        for (var i = 0; i < barcode.Value.Length; i++)
            sum += (i + 1) * (barcode.Value[i] - 32);
        return $"{Symbol(StartB)}{data}{Symbol(sum % 103)}{Symbol(Stop)}";
    }

    private static char Symbol(int value) => (char)(value == 0 ? 0xC2 : value < 95 ? value + 32 : value + 100);
}
