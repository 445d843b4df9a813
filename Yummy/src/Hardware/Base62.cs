/*
 * Converts non-negative whole numbers to and from base-62 strings, most significant digit first. A
 * digit's value is its position in Digits. The Int32 parse runs the Int64 parse and then checks
 * the range.
 */
namespace Yummy.Hardware;

/// <summary>
/// Whole numbers written with the 62 digits "0-9A-Za-z" (case matters).
/// </summary>
public static class Base62
{
    private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

    public static string ToString62(long value)
    {
        if (value < 0)
            throw new ArgumentOutOfRangeException(nameof(value));
        var s = "";
        // The do-while writes at least one digit, so 0 gives "0".
        do
        {
            s = Digits[(int)(value % 62)] + s;
            value /= 62;
        } while (value > 0);
        return s;
    }

    public static bool Int64TryParseBase62(string input, out long value)
    {
        value = 0;
        if (string.IsNullOrEmpty(input))
            return false;
        foreach (var c in input)
        {
            var d = Digits.IndexOf(c);
            // This stops the total from overflowing: value * 62 + d fits in a long exactly when
            // value is at most (long.MaxValue - d) / 62. For example, "10" gives 1 * 62 + 0 = 62.
            if (d < 0 || value > (long.MaxValue - d) / 62)
            {
                // Any failure sets value to 0.
                value = 0;
                return false;
            }
            value = value * 62 + d;
        }
        return true;
    }

    public static bool Int32TryParseBase62(string input, out int value)
    {
        var ok = Int64TryParseBase62(input, out var v) && v <= int.MaxValue;
        value = ok ? (int)v : 0;
        return ok;
    }
}
