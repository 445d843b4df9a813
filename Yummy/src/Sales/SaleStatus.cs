/*
 * Sale lifecycle stages, numbered in order from Prepared (0) to Paid (5).
 */
namespace Yummy.Sales
{
    public enum SaleStatus
    {
        Prepared = 0,
        Packed = 1,
        Shipped = 2,
        Received = 3,
        Finalised = 4,
        Paid = 5
    }
}
