/*
 * Outer is 1 and Inner is 2, so a default value of 0 matches neither member.
 */
namespace ZensaRix.Barcodes
{
    public enum QuantityType
    {
        Outer = 1,
        Inner = 2
    }
}
