/*
 * FieldRow turns a field number and a row number into a fixed-width base-36 barcode label, and
 * ParseLabel reads that same layout back into the two numbers. FieldRowDetailed describes a row's
 * length over a date range, and its constructor rejects bad input.
 */
using System;
using Yummy.Hardware;

namespace Yummy.Agronomy
{
    /// <summary>
    /// A class that represents the row of a field.
    /// </summary>
    public class FieldRow
    {
		/// <summary>
		/// The field part takes two base-36 digits and the row part three, so a label is five
		/// characters long.
		/// </summary>
		private const int Base = 36;
        static readonly int FieldLen = 2;
        static readonly int RowLen = 3;

        public FieldRow( int fieldNumber, int rowNumber, int length) {

            FieldNumber = fieldNumber;
            RowNumber = rowNumber;
            Length = length;
        }
        public int FieldNumber { get; private set; }
        public int RowNumber { get; private set; }
        public int Length { get; private set; }

        /// <summary>
        /// 36^2 - 1 = 1295 is the largest field number that fits in two digits, and MaxRow is 36^3
        /// - 1 = 46655.
        /// </summary>
        public static int MaxField { get { return (int)Math.Pow(Base, FieldLen) - 1; } }
        public static int MaxRow { get { return (int)Math.Pow(Base, RowLen)-1; } }

        public static Scancode MakeRowLabel(int fieldNumber, int rowNumber) {
            var lenTup = (FieldLen, RowLen);
            // Both numbers are checked before formatting, so an out-of-range number throws instead
            // of producing a longer label that ParseLabel would reject.
            if (!validateLength(fieldNumber, lenTup.FieldLen, Base)) {
                throw new OverflowException($"MakeRowLabel: fieldNumber ({fieldNumber}) too large to fit into barcode format!");
            }
            if (!validateLength(rowNumber, lenTup.RowLen, Base)) {
                throw new OverflowException($"MakeRowLabel: RowNumber ({rowNumber}) too large to fit into barcode format!");
            }

            // Left-padding with '0' keeps the widths fixed, so field 5 becomes "05" and row 5
            // becomes "005".
            var fieldpart = Base36.ToStringWithBase(fieldNumber, Base).PadLeft(lenTup.FieldLen, '0');
            var rowpart = Base36.ToStringWithBase(rowNumber, Base);
            rowpart = rowpart.PadLeft(lenTup.RowLen, '0');

            var s = fieldpart + rowpart;
            return new Scancode(BarcodeType.FieldRow, s);
        }

        private static bool validateLength(int testValue, int maxlength, int basevalue) {
            // Negative values are rejected, and so are values that need more than maxlength
            // digits.
            return testValue < Math.Pow(basevalue, maxlength) && testValue >= 0;

        }

        public static (int fieldNumber, int rowNumber) ParseLabel(string labelValue) {
            // Surrounding whitespace and lowercase letters are accepted, because the label is
            // trimmed and upper-cased before parsing.
            var s = labelValue.Trim().ToUpper();
            bool fb,rb;
            int fieldValue;
            int rowValue;
            // Any length other than five skips parsing, so the field check below throws first for
            // such input.
            if (s.Length == FieldLen + RowLen) {
                fb = Base36.Int32TryParseWithBase(s.Substring(0,2),Base,out fieldValue);
                rb = Base36.Int32TryParseWithBase(s.Substring(2,3),Base,out rowValue);

            }else {
                fb = false;
                rb = false;
                fieldValue = 0;
                rowValue = 0;
				}
                if (!fb ) {throw new ArgumentOutOfRangeException("fieldNumber");}
                if (! rb) {throw new ArgumentOutOfRangeException("rowNumber");}
                return (fieldValue, rowValue);
            
        }
        public static FieldRow FromLabel(string label) {
            var (f, r) = ParseLabel(label);
            // A label carries no row length, so the row starts at 0 until SetLength is called.
            return new FieldRow(f, r, 0);
        }

        public void SetLength(int length) {
            Length = length;
        } 
    }


    /// <summary>
    /// Represents information about a row over a period of time.
    /// </summary>
    public class FieldRowDetailed {
        public FieldRowDetailed(int fieldNumber, int rowNumber, int length, DateTime effectiveDate, DateTime? expiryDate) {

            // A null expiry skips this check, and an expiry equal to the effective date is
            // accepted.
            if (expiryDate.HasValue && expiryDate < effectiveDate) {
                throw new ArgumentException("Expiry date can not be a date before the effective date", nameof(expiryDate));
            }

            if (length < 0) {
                throw new ArgumentException("Length can not be negative", nameof(length));
            }

            FieldNumber = fieldNumber;
            RowNumber = rowNumber;
            Length = length;
            EffectiveDate = effectiveDate;
            ExpiryDate = expiryDate;
        }

        public int FieldNumber { get;}
        public int RowNumber { get; }
        public int Length { get; }
        public DateTime EffectiveDate { get; }
        public DateTime? ExpiryDate { get; }

    }
}
