/*
 * Holds a box tag's fields as display strings and turns them into a barcode. GetBarcode parses the
 * numeric strings, builds a PunnetBoxTag and encodes it with PunnetBoxTag.MakePunnetBoxTag. The
 * name fields, BarcodeLabel and BarcodeEncodedValue play no part in that conversion.
 */
using System;
using Yummy.Hardware;

namespace Yummy.Packing
{
    public class PunnetBoxTagViewModel
    {
        public PunnetBoxTagViewModel(string barcodeEncodedValue, string barcodeLabel, string punnetTypeId, string punnetTypeName, string quantity, string employeeId, string employeeName, string sequenceNumber)
        {
            BarcodeEncodedValue = barcodeEncodedValue;
            BarcodeLabel = barcodeLabel;
            PunnetTypeId = punnetTypeId;
            PunnetTypeName = punnetTypeName;
            Quantity = quantity;
            EmployeeId = employeeId;
            EmployeeName = employeeName;
            SequenceNumber = sequenceNumber;
        }

        public string BarcodeEncodedValue { get; private set; }
        public string BarcodeLabel { get; private set; }
        public string PunnetTypeId { get; private set; }
        public string PunnetTypeName { get; private set; }
        public string Quantity { get; private set; }
        public string EmployeeId { get; private set; }
        public string EmployeeName { get; private set; }
        public string SequenceNumber { get; private set; }

        public Scancode GetBarcode()
        {
            int empid = 0;
            int sequenceNumber = 0;
            // Blank employee or sequence text leaves the value at 0. Non-blank text that is not an
            // integer throws ArgumentException.
            if (!string.IsNullOrWhiteSpace(EmployeeId)) {
                if (!int.TryParse(EmployeeId, out empid)) {
                    throw new ArgumentException("Incorrect employee id: " + EmployeeId);
                }
            }
            if (!string.IsNullOrWhiteSpace(SequenceNumber)) {
                if (!int.TryParse(SequenceNumber, out sequenceNumber)) {
                    throw new ArgumentException("Incorrect sequence id: " + SequenceNumber);
                }
            }
            // Quantity and type have no blank case: both must parse.
            if (!int.TryParse(Quantity, out var qty)) {
                throw new ArgumentException("Incorrect quantity: " + Quantity);
            }
            if (!int.TryParse(PunnetTypeId, out var punTypeId)) {
                throw new ArgumentException("Incorrect punnet type id: " + PunnetTypeId);
            }

            // Zero or negative employee and sequence values become null, so they are left out of
            // the barcode. An employee given with a blank sequence makes the PunnetBoxTag
            // constructor throw.
            var box = new PunnetBoxTag(punTypeId, qty, sequenceNumber <= 0 ? null : sequenceNumber, empid <= 0 ? null : empid);

            return PunnetBoxTag.MakePunnetBoxTag(box);            
        }
    }
}
