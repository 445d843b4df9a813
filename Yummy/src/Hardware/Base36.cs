namespace Yummy.Hardware;

/// <summary>
/// Whole numbers written with the digits "0-9A-Z". A radix below 36 and a first digit above 0
/// take a run of that alphabet: (34, 1) uses '1'..'Y', so '1' is the zero digit.
/// </summary>
public static class Base36
{
    private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

    public static string ToStringWithBase(int value, int radix = 36, int firstDigit = 0)
    {
        if (value < 0 || radix < 2 || firstDigit + radix > Digits.Length)
            throw new ArgumentOutOfRangeException(nameof(value));
        var s = "";
        do
        {
            s = Digits[firstDigit + value % radix] + s;
            value /= radix;
        } while (value > 0);
        return s;
    }

    public static bool Int32TryParseWithBase(string input, int radix, out int value) => Int32TryParseWithBase(input, radix, 0, out value);

    public static bool Int32TryParseWithBase(string input, int radix, int firstDigit, out int value)
    {
        value = 0;
        if (string.IsNullOrEmpty(input))
            return false;
        long v = 0;
        foreach (var c in input.ToUpperInvariant())
        {
            var d = Digits.IndexOf(c) - firstDigit;
            if (d < 0 || d >= radix)
                return false;
            v = v * radix + d;
            if (v > int.MaxValue)
                return false;
        }
        value = (int)v;
        return true;
    }
}
