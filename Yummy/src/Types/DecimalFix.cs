/*
 * Removes trailing zeros from a decimal's scale by division, so 2.500m becomes 2.5m.
 */
namespace Yummy.Types;

public static class DecimalFix
{
    public static decimal Normalize(this decimal value) => value / 1.000000000000000000000000000000000m;
}
