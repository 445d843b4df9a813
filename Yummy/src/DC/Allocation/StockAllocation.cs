/*
 * Read-only record that links a grower consignment line item to a customer order line item by Id,
 * with the trays allocated and a status.
 */
namespace Yummy.DC.Allocation
{
    public class StockAllocation
    {
        public int Id { get; private set; }
        public int GrowerConsignmentLineItemId { get; private set; }
        public int CustomerOrderLineItemId { get; private set; }
        public int TrayCount { get; private set; }
        public StockAllocationStatus Status { get; private set; }
    }
}
