/*
 * Defines status enums for stock allocation and order line items, whose later member names match.
 */
namespace Yummy.DC.Allocation;

public enum StockAllocationStatus
{
    InStock,
    Allocated,
    Priced,
    KnockedOut,
    Accepted
}

public enum CustomerOrderLineItemStatus
{
    Unallocated,
    Allocated,
    Priced,
    KnockedOut,
    Accepted
}
