/*
 * Encodes a box's punnet type, quantity, optional sequence and optional employee id as a
 * fixed-width base-62 string inside a Scancode, and decodes such strings back. MakePunnetBoxTag
 * asks getCodeLengths for each field's width, checks each value with validateLength, then pads the
 * fields and joins them. ParseLabel does the reverse, choosing field widths from the total length
 * alone, so each layout picked when encoding must give a distinct length. ParseOldBoxLabel reads
 * an older PunnetBox barcode with the Base36 helper and yields the same tag type.
 */
using System;
using Yummy.Hardware;

namespace Yummy.Packing
{
	public class PunnetBoxTag
	{
		/// <summary>
		/// Radix of the label digits. A field of n characters holds values below 62^n, for example
		/// below 3844 for two characters.
		/// </summary>
		const int Base = 62;

		public PunnetBoxTag(int punnetTypeId, int qty, int? sequence, int? employeeId)
		{
			PunnetTypeId = punnetTypeId;
			Qty = qty;
			Sequence = sequence;
			EmployeeId = employeeId;
			// An employee id is only encoded alongside a sequence, so a tag with an employee but
			// no sequence is rejected here. A sequence on its own is allowed.
			if (EmployeeId.HasValue && (Sequence == null)) {
				throw new ArgumentOutOfRangeException("sequence must have a value if EmployeeId has a value");
			}
		}

		public int PunnetTypeId { get; private set; }
		public int Qty { get; private set; }
		public int? Sequence { get; private set; }
		public int? EmployeeId { get; private set; }

		public Scancode GetBarcode()
		{
			return MakePunnetBoxTag(this);
		}

		public override string ToString()
		{
			// Null parts print as empty text, so a tag with neither value shows just a comma.
			return $"{EmployeeId},{Sequence}";
		}

		/// <summary>
		/// Every value is checked before encoding because PadLeft never shortens a string. A
		/// too-large value would lengthen its field, change the total length and shift the fields
		/// that ParseLabel reads.
		/// </summary>
		public static Scancode MakePunnetBoxTag(PunnetBoxTag p)
		{
			(int punSize, int qtySize, int sequenceSize, int empSize) = getCodeLengths(p);

			//make sure the int values will fit in the char arrays
			if (!validateLength(p.PunnetTypeId, punSize)) {
				throw new OverflowException($"MakePunnetBoxTag: PunnetTypeId ({p.PunnetTypeId}) too large to fit into barcode format!");
			}

			if (!validateLength(p.Qty, qtySize)) {
				throw new OverflowException($"MakePunnetBoxTag: Qty ({p.Qty}) too large to fit into barcode format!");
			}

			if (p.EmployeeId != null) {
				if (!validateLength(p.EmployeeId.Value, empSize)) {
					throw new OverflowException($"MakePunnetBoxTag: EmployeeId ({p.EmployeeId}) too large to fit into barcode format!");
				}
			}

			if (p.Sequence != null) {
				if (!validateLength(p.Sequence.Value, sequenceSize)) {
					throw new OverflowException($"MakePunnetBoxTag: Sequence ({p.Sequence}) too large to fit into barcode format!");
				}
			}

			//convert values to base62
			string p62 = Yummy.Hardware.Base62.ToString62(p.PunnetTypeId).PadLeft(punSize, '0');
			string q62 = Yummy.Hardware.Base62.ToString62(p.Qty);
			q62 = q62.PadLeft(qtySize, '0');
			string e62 = p.EmployeeId != null ? Yummy.Hardware.Base62.ToString62(p.EmployeeId.Value).PadLeft(empSize, '0') : string.Empty;
			string s62 = p.Sequence != null ? Yummy.Hardware.Base62.ToString62(p.Sequence.Value).PadLeft(sequenceSize, '0') : string.Empty;

			// Fields are joined as type, quantity, sequence, employee, and absent ones add
			// nothing. Example: type 5, qty 12, sequence 100, employee 7 gets widths 1, 2, 2, 3,
			// which makes an 8-character string, the layout ParseLabel reads for length 8.
			string data = p62 + q62 + s62 + e62;

			return new Scancode(BarcodeType.PunnetBoxTag, data);
		}

		static bool validateLength(int testValue, int maxlength)
		{
			// Accepts 0 through Base^maxlength minus one; negative values are rejected as well.
			if (testValue >= Math.Pow(Base, maxlength)) {
				return false;
			}
			if (testValue < 0) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Chooses field widths from which values are present, and the quantity always takes two
		/// characters. The total length is 4 with no sequence or employee, 7 with a sequence only,
		/// and 8, 9 or 10 with an employee.
		/// </summary>
		static (int , int , int, int) getCodeLengths(PunnetBoxTag b)
		{
			//this gives us a varying length barcode format, but the trade-off is supporting lengthier employeeId: if the employee value is visible
			// then we can use a shorter punnet type id sequence number
			int punsize; 
			int qtysize=2;
			int seqsize = 0;
			int empsize = 0;

			if (b.EmployeeId != null) {
				// With an employee, the type takes one character when below 62 and two otherwise.
				punsize = 1;
				if (!validateLength(b.PunnetTypeId, 1)) {
					punsize++;
				}
				seqsize = 2;
				// Sequence is non-null here because the constructor rejects an employee without a
				// sequence.
				// A two-digit type always takes the three-digit sequence, so its label is 10 long
				// and ParseLabel can tell it from the one-digit type's 9.
				if (!validateLength(b.Sequence.Value, seqsize) || punsize == 2) {
					seqsize++;
				}
				// Employee ids must therefore be below 62^3, which is 238328.
				empsize = 3;
			}
			else if (b.Sequence != null) {
				// Without an employee the layout is fixed: a two-character type and a
				// three-character sequence, 7 characters in total.
				punsize = 2;
				qtysize = 2;
				seqsize = 3;
			}
			else {
				punsize = 2;
			}
			return (punsize,qtysize,seqsize,empsize);
		}

		/// <summary>
		/// Trims the input, then picks field widths from its total length. Each base-62 field must
		/// parse. On failure an ArgumentOutOfRangeException names the first bad field, checked in
		/// the order type, quantity, sequence, employee.
		/// </summary>
		public static PunnetBoxTag ParseLabel(string labelValue)
		{
			var label = labelValue.Trim();
			int punTypeId;
			int qty;
			int seq;
			int emp;
			bool p, q, s, e;
			PunnetBoxTag box;

			// Length 10 is a two-digit type with a three-digit sequence and employee. Length 9 is
			// a one-digit type with the same widths, and length 8 is a one-digit type with a
			// two-digit sequence.
			if (label.Length == 10) {
				p = Yummy.Hardware.Base62.Int32TryParseBase62(label.Substring(0, 2), out punTypeId);
				q = Yummy.Hardware.Base62.Int32TryParseBase62(label.Substring(2, 2), out qty);
				s = Yummy.Hardware.Base62.Int32TryParseBase62(label.Substring(4, 3), out seq);
				e = Yummy.Hardware.Base62.Int32TryParseBase62(label.Substring(7, 3), out emp);
				// The tag is built before the parse flags are checked, and on any failed field the
				// throw below discards it.
				box = new PunnetBoxTag(punTypeId, qty, seq, emp);
			}
			else if (label.Length == 9) {
				p = Yummy.Hardware.Base62.Int32TryParseBase62(label.Substring(0, 1), out punTypeId);
				q = Yummy.Hardware.Base62.Int32TryParseBase62(label.Substring(1, 2), out qty);
				s = Yummy.Hardware.Base62.Int32TryParseBase62(label.Substring(3, 3), out seq);
				e = Yummy.Hardware.Base62.Int32TryParseBase62(label.Substring(6, 3), out emp);
				box = new PunnetBoxTag(punTypeId, qty, seq, emp);
			}
			else if (label.Length == 8) {
				p = Yummy.Hardware.Base62.Int32TryParseBase62(label.Substring(0, 1), out punTypeId);
				q = Yummy.Hardware.Base62.Int32TryParseBase62(label.Substring(1, 2), out qty);
				s = Yummy.Hardware.Base62.Int32TryParseBase62(label.Substring(3, 2), out seq);
				e = Yummy.Hardware.Base62.Int32TryParseBase62(label.Substring(5, 3), out emp);
				box = new PunnetBoxTag(punTypeId, qty, seq, emp);
			}
			else if (label.Length == 7) 
			{
				// Length 7 has no employee, and length 4 below has neither sequence nor employee.
				// Their missing flags are set true, so only the fields that were parsed are
				// checked.
				p = Yummy.Hardware.Base62.Int32TryParseBase62(label.Substring(0, 2), out punTypeId);
				q = Yummy.Hardware.Base62.Int32TryParseBase62(label.Substring(2, 2), out qty);
				s = Yummy.Hardware.Base62.Int32TryParseBase62(label.Substring(4, 3), out seq);
				e = true;
				box = new PunnetBoxTag(punTypeId, qty, seq, null); // no emp
			}
			else if (label.Length == 4) 
			{
				p = Yummy.Hardware.Base62.Int32TryParseBase62(label.Substring(0, 2), out punTypeId);
				q = Yummy.Hardware.Base62.Int32TryParseBase62(label.Substring(2, 2), out qty);
				s = true;
				e = true;
				box = new PunnetBoxTag(punTypeId, qty, null, null);
			}
			else
			{
				// Any other length is reported as a type failure, since p is checked first.
				p = false;
				q = false;
				s = false;
				e = false;
				box = null;
			}

			if (!p) { throw new ArgumentOutOfRangeException("pun"); }
			if (!q) { throw new ArgumentOutOfRangeException("qty"); }
			if (!s) { throw new ArgumentOutOfRangeException("seq"); }
			if (!e) { throw new ArgumentOutOfRangeException("emp"); }

			return box;
		}

		/// <summary>
		/// Reads an older PunnetBox barcode of 4 characters (type, quantity) or 7 (with a
		/// three-character sequence added). It returns false rather than throwing on a wrong
		/// barcode type, wrong length or a field that won't parse.
		/// </summary>
		public static bool ParseOldBoxLabel(Scancode barcode, out PunnetBoxTag box)
		{
			box = null;
			if (barcode.Type != BarcodeType.PunnetBox) {
				return false;
			}
			string wholeLabel = barcode.Value;
			string label = wholeLabel.Trim().ToUpper().Replace('Z', 'O');
			// Z is mapped to O in the text that gets parsed, but a label whose original text
			// already contains O in either case is rejected. Any O that reaches the parser
			// therefore came from a Z.
			if (wholeLabel.ToUpper().Contains('O')) {
				return false;
			}
			// seq stays -1 for the 4-character form, and that value later selects a tag without a
			// sequence.
			int punTypeId, qty, seq = -1;
			if (label.Length == 4) {
				if (!Base36.Int32TryParseWithBase(label.Substring(0, 2), 34, 1, out punTypeId) ||
					!Base36.Int32TryParseWithBase(label.Substring(2, 2), 34, 1, out qty)) {
					//failed
					return false;
				}
			}
			else if (label.Length == 7) {
				if (!Base36.Int32TryParseWithBase(label.Substring(0, 2), 34, 1, out punTypeId) ||
					!Base36.Int32TryParseWithBase(label.Substring(2, 2), 34, 1, out qty) ||
					!Base36.Int32TryParseWithBase(label.Substring(4, 3), 34, 1, out seq)) {
					//failed
					return false;
				}
			}
			else {
				//failed
				return false;
			}
			if (seq == -1) {
				box = new PunnetBoxTag(punTypeId, qty, null, null);
			}
			else {
				box = new PunnetBoxTag(punTypeId, qty, seq, null);
			}
			return true;
		}
    }
}
