/*
 * Models a billing record for a pay period and an event announcing that billable periods were
 * invoiced. CreateNew builds a period with Id -1, a computed cost and a generation timestamp. The
 * event carries the organisation code, the period start and end and the invoice number, and can
 * wrap itself in an envelope.
 */
using Yummy.Types;

namespace Yummy.QuabeTo
{
    public class BillablePeriod
    {
        public int Id { get; private set; }

        public string OrgCode { get; private set; }

        public DateTime PayPeriodStart { get; private set; }

        public DateTime PayPeriodEnd { get; private set; }

        public int Payslips { get; private set; }

        public int Workers { get; private set; }

        public decimal Quantity { get; private set; }

        public decimal UnitCost { get; private set; }

        public decimal Cost { get; private set; }

        public string Description { get; private set; }

        public DateTimeOffset GeneratedDate { get; private set; }

        public string ApprovedBy { get; private set; }

        public string InvoiceNumber { get; private set; }

        public static BillablePeriod CreateNew(string orgCode, DateTime periodStart, DateTime periodEnd, int payslips, int workers, decimal quantity, decimal unitCost, string description)
        {
            // Cost is computed once here from the two inputs: for example, quantity 3 at unit cost
            // 2.50 gives 7.50. GeneratedDate is local time with its offset. ApprovedBy and
            // InvoiceNumber are not assigned, so they stay null.
            BillablePeriod billablePeriod = new()
            {
                Id = -1,
                OrgCode = orgCode,
                PayPeriodStart = periodStart,
                PayPeriodEnd = periodEnd,
                Payslips = payslips,
                Workers = workers,
                Quantity = quantity,
                UnitCost = unitCost,
                Cost = quantity * unitCost,
                Description = description,
                GeneratedDate = DateTimeOffset.Now,
            };

            return billablePeriod;
        }
    }

    public class BillablePeriodsInvoicedEvent : IYummyEvent
    {
        public Guid Id { get; private set; }

        public string OrgCode { get; private set; }

        public DateTime PeriodStart { get; private set; }

        public DateTime PeriodEnd { get; private set; }

        public string InvoiceNumber { get; private set; }

        public int EventStream => 900;

        public BillablePeriodsInvoicedEvent(Guid id, string orgCode, DateTime periodStart, DateTime periodEnd, string invoiceNumber, int eventStream = 900)
        {
            Id = id;
            OrgCode = orgCode;
            PeriodStart = periodStart;
            PeriodEnd = periodEnd;
            InvoiceNumber = invoiceNumber;
        }
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            // Wraps this event as the payload of a typed envelope, in the same way as the customer
            // messages, passing null as the final argument.
            IEnvelope<BillablePeriodsInvoicedEvent> envelope = Envelope<BillablePeriodsInvoicedEvent>.Create(this, orgCode, username, stationName, null);

            return envelope;
        }
    }
}
