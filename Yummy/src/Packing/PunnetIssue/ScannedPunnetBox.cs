/*
 * Holds the data read from one scanned punnet box: the employee, the sequence number, the time of
 * the scan, the quantity and the punnet type, all fixed at construction.
 */
namespace Yummy.Packing.PunnetIssue
{
    public class ScannedPunnetBox
    {
        public ScannedPunnetBox(int employeeId, int sequenceNo, DateTimeOffset scanDate, int qty, int punnetTypeId)
        {
            EmployeeId = employeeId;
            SequenceNo = sequenceNo;
            ScanDate = scanDate;
            Qty = qty;
            PunnetTypeId = punnetTypeId;
        }

        public int EmployeeId { get; private set; }

        public int SequenceNo { get; private set; }

        public DateTimeOffset ScanDate { get; private set; }

        public int Qty { get; private set; }

        public int PunnetTypeId { get; private set; }
    }
}
