/*
 * Holds worker tag fields as strings and builds a Scancode by parsing the employee and sequence
 * numbers and handing them to WorkerTag.MakeWorkerTagLabel.
 */
using System;
using Yummy.Hardware;
using Yummy.Work;

namespace Yummy.Packing
{
    public class WorkerTagViewModel
    {
        public WorkerTagViewModel(string barcodeEncodedValue, string barcodeLabel, string employeeId, string employeeName, string sequenceNumber)
        {
            BarcodeEncodedValue = barcodeEncodedValue;
            BarcodeLabel = barcodeLabel;
            EmployeeId = employeeId;
            EmployeeName = employeeName;
            SequenceNumber = sequenceNumber;
        }

        public string BarcodeEncodedValue { get; private set; }
        public string BarcodeLabel { get; private set; }
        public string EmployeeId { get; private set; }
        public string EmployeeName { get; private set; }
        public string SequenceNumber { get; private set; }

        public Scancode GetBarcode()
        {
            int parsedEmployee;
            // TryParse lets a bad value raise ArgumentException naming the offending text; null,
            // empty, non-numeric or out-of-Int32-range strings all fail here.
            if(!Int32.TryParse(EmployeeId, out parsedEmployee))
            {
                throw new ArgumentException("Incorrect employee id: " + EmployeeId);
            }
            int parsedSequence;
            if (!Int32.TryParse(SequenceNumber, out parsedSequence))
            {
                throw new ArgumentException("Incorrect sequence id: " + SequenceNumber);
            }

            return WorkerTag.MakeWorkerTagLabel(parsedEmployee, parsedSequence);
        }
    }
}
