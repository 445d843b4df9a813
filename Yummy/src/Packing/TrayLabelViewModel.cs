/*
 * Holds the display fields of a packing tray label as strings and converts the numeric ones into a
 * tray-label Scancode. MakeAPackTrayLabel34 packs employee, punnet type and sequence numbers as
 * base-34 text padded with '1' to widths of 3, 2 and 3. ParseLabel reverses that split by fixed
 * offsets, so the widths, limits and character swaps in both methods must stay in step.
 */
using System;
using Yummy.Hardware;

namespace Yummy.Packing
{
    public class TrayLabelViewModel
    {
        public TrayLabelViewModel(string barcodeEncodedValue, string barcodeLabel, string employeeId, string employeeName, string punnetTypeId, string punnetTypeDescription, string sequenceNumber)
        {
            BarcodeEncodedValue = barcodeEncodedValue;
            BarcodeLabel = barcodeLabel;
            EmployeeId = employeeId;
            EmployeeName = employeeName;
            PunnetTypeId = punnetTypeId;
            PunnetTypeDescription = punnetTypeDescription;
            SequenceNumber = sequenceNumber;
        }
        
        public string BarcodeEncodedValue { get; private set; }
        public string BarcodeEncodedWithStartAndStop { get; private set; }
        public string BarcodeLabel { get; private set; }
        public string EmployeeId { get; private set; }
        public string EmployeeName { get; private set; }
        public string PunnetTypeId { get; private set; }
        public string PunnetTypeDescription { get; private set; }
        public string SequenceNumber { get; private set; }

        public Scancode GetBarcode()
        {
            // int.Parse throws on empty or non-numeric strings instead of reporting failure, and
            // values past the range checks below raise OverflowException.
            return MakeAPackTrayLabel34(int.Parse(EmployeeId), int.Parse(PunnetTypeId), int.Parse(SequenceNumber));
        }

        /// <summary>
        /// Generate tray label, version 3.4 (Saturday, 28 May 2022) and later Version 3.4.8
        /// </summary>
        public static Scancode MakeAPackTrayLabel34(
            int employeeId,
            int punnetTypeId,
            int sequenceNo
        )
        {
            // 39304 is 34^3, the count of values three base-34 digits can hold, so 0..39303 fits
            // the three-character employee field; 1156 is 34^2 and plays the same role for the
            // two-character punnet field.
            if (employeeId >= 39304)
            {
                throw new OverflowException(String.Format("MakeAPackTrayLabel: EmployeeId ({0}) too large to fit into barcode format!", employeeId));
            }

            if (punnetTypeId >= 1156)
            {
                throw new OverflowException(String.Format("MakeAPackTrayLabel: PunnetTypeId ({0}) too large to fit into barcode format!", punnetTypeId));
            }

            if (sequenceNo >= 39304)
            {
                throw new OverflowException(String.Format("MakeAPackTrayLabel: SequenceNo ({0}) too large to fit into barcode format!", sequenceNo));
            }

            // 1 Soll employeeId belegen = 0..39303     pad with 1 (try to) to 3 places later
            string label0 = Base36.ToStringWithBase(employeeId, 34, 1).Replace('O', 'Z');
            // The 'O' to 'Z' swap above keeps the letter O out of every field, which ParseLabel
            // relies on when it rejects any O in its input.
            label0 = label0.PadLeft(3, '1');

            // 2 Soll punnetTypeId belegen = 0..1155    pad with 1 (try to) to 2 places later
            string label1 = Base36.ToStringWithBase(punnetTypeId, 34, 1).Replace('O', 'Z');
            label1 = label1.PadLeft(2, '1');

            // 3 Soll sequenceNo belegen = 0..39303     pad with 1 (try to) to 3 places later
            string label2 = Base36.ToStringWithBase(sequenceNo, 34, 1).Replace('O', 'Z');
            label2 = label2.PadLeft(3, '1');

            // The order employee, punnet, sequence fixes the offsets 0, 3 and 5 that ParseLabel
            // reads.
            return new Scancode(BarcodeType.TrayLabel, label0 + label1 + label2);
        }

        /// <summary>
        /// Parse tray label, version 3.4 and later (Version 3.4.8)
        /// </summary>
        public static (
            bool validParse,
            int employeeId,
            int punnetTypeId,
            int sequenceNo
        ) ParseLabel(
            string trayLabel
        )
        {
            bool allGood = true;
            // Z is turned back into O so the base-34 parser sees the digit the encoder replaced,
            // and upper-casing lets lowercase input through.
            string label = trayLabel.Trim().ToUpper().Replace('Z', 'O');

            int employeeId = 0;
            int punnetTypeId = 0;
            int sequenceNo = 0;

            // An encoded label never holds O, so one in the raw input, checked before the Z swap,
            // means it was not made by the encoder; a wrong length leaves all three ids at zero.
            if ((label.Length != 8) || (trayLabel.ToUpper().Contains('O')))
            {
                allGood = false;
            }
            else
            {
                bool OK;
                OK = Base36.Int32TryParseWithBase(label.Substring(0, 3), 34, 1, out employeeId);
                // The non-short-circuit & still runs every parse after a failure, so each out
                // value is assigned, but callers should ignore the ids when validParse is false.
                OK = OK & Base36.Int32TryParseWithBase(label.Substring(3, 2), 34, 1, out punnetTypeId);
                OK = OK & Base36.Int32TryParseWithBase(label.Substring(5, 3), 34, 1, out sequenceNo);
                allGood = OK;
            }
            return (allGood, employeeId, punnetTypeId, sequenceNo);
        }
    }
}
