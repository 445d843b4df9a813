/*
 * Encodes an employee id, a punnet type id and a sequence number into a base-62 punnet barcode,
 * and parses such a barcode back. MakeLabel picks segment widths with getCodeLengths, checks that
 * each value fits with validateLength, then zero-pads and joins the segments. The segments have no
 * separators, so ParseLabel splits them by total length alone. FromLabel and GetBarcode are thin
 * wrappers that move between the tag and its barcode.
 */
using Yummy.Hardware;

namespace Yummy.Packing.PunnetScanning;

public class PunnetTag(int employeeId, int punnetTypeId, int sequence)
{
	private const int Base = 62;

	public int EmployeeId { get; private set; } = employeeId;
	public int PunnetTypeId { get; private set; } = punnetTypeId;
	public int Sequence { get; private set; } = sequence;

	public Scancode GetBarcode() => MakeLabel(EmployeeId, PunnetTypeId, Sequence);

	/// <summary>
	/// The widths are 3/1/4 (8 chars), 3/2/4 (9) or 4/2/4 (10). For example, employee 100 with
	/// punnet type 5 and sequence 7 gets 3/1/4, so the segments pad to 3, 1 and 4 characters.
	/// </summary>
	public static Scancode MakeLabel(int employeeId, int punnetTypeId, int sequence)
	{
		var labelLengths = getCodeLengths(employeeId, punnetTypeId, sequence);

		// Negative values throw OverflowException here, and so do values too large even for a
		// widened segment: an employee id of 62^4 = 14,776,336 or more, a punnet type id of 3,844
		// or more, or a sequence of 14,776,336 or more.
		if (!validateLength(employeeId, labelLengths.emp)) throw new OverflowException($"MakeLabel: EmployeeId ({employeeId}) too large to fit into barcode format!");
		if (!validateLength(punnetTypeId, labelLengths.pun)) throw new OverflowException($"MakeLabel: PunnetId ({punnetTypeId}) too large to fit into barcode format!");
		if (!validateLength(sequence, labelLengths.seq)) throw new OverflowException($"MakeLabel: Sequence ({sequence}) too large to fit into barcode format!");

		// Padding with '0' keeps each segment at a fixed width, so ParseLabel can split the label
		// by position.
		var employeeIdSegment = Base62.ToString62(employeeId).PadLeft(labelLengths.emp, '0');
		var punnetIdSegment = Base62.ToString62(punnetTypeId);
		punnetIdSegment = punnetIdSegment.PadLeft(labelLengths.pun, '0');
		var sequenceSegment = Base62.ToString62(sequence);
		sequenceSegment = sequenceSegment.PadLeft(labelLengths.seq, '0');

		var labelValue = employeeIdSegment + punnetIdSegment + sequenceSegment;
		return new(BarcodeType.PunnetTag, labelValue);
	}

	/// <summary>
	/// True only for 0 &lt;= value &lt; 62^maxlength, that is, when the value fits in maxlength
	/// base-62 digits; for 3 digits the limit is 238,328.
	/// </summary>
	private static bool validateLength(int testValue, int maxlength) =>
		testValue < Math.Pow(Base, maxlength) && testValue >= 0;

	/// <summary>
	/// An employee id of 238,328 or more widens its segment to 4, and a punnet type id of 62 or
	/// more widens its segment to 2. A 4-character employee segment also forces 2 characters for
	/// the punnet type, so the widths always add up to 8, 9 or 10. The sequence width is fixed at
	/// 4.
	/// </summary>
	private static (int emp, int pun, int seq) getCodeLengths(int employeeId, int punnetId, int sequence)
	{
		const int RCBCPunnetsMaxSequenceLength = 4;

		var employeeBarcodeLength = 3;
		if (!validateLength(employeeId, employeeBarcodeLength)) employeeBarcodeLength++;
		var punnetIdLength = 1;
		if (!validateLength(punnetId, punnetIdLength)) punnetIdLength++;

		if (employeeBarcodeLength == 4)
		{
			punnetIdLength = 2;
		}

		return (
			employeeBarcodeLength,
			punnetIdLength,
			RCBCPunnetsMaxSequenceLength
			);
	}

	/// <summary>
	/// Segment boundaries come only from the trimmed length: 10 splits 4/2/4, 9 splits 3/2/4 and 8
	/// splits 3/1/4, matching the widths MakeLabel can produce.
	/// </summary>
	public static (int emp, int pun, int seq) ParseLabel(string labelValue)
	{
		var val = labelValue.Trim();

		bool employeeIdOk, punnetIdOk, sequenceOk;
		int employeeId, punnetTypeId, sequence;
		if (val.Length == 10)
		{
			employeeIdOk = Base62.Int32TryParseBase62(val[0..4], out employeeId);
			punnetIdOk = Base62.Int32TryParseBase62(val[4..6], out punnetTypeId);
			sequenceOk = Base62.Int32TryParseBase62(val[6..], out sequence);
		}
		else if (val.Length == 9)
		{
			employeeIdOk = Base62.Int32TryParseBase62(val[0..3], out employeeId);
			punnetIdOk = Base62.Int32TryParseBase62(val[3..5], out punnetTypeId);
			sequenceOk = Base62.Int32TryParseBase62(val[5..], out sequence);
		}
		else if (val.Length == 8)
		{
			employeeIdOk = Base62.Int32TryParseBase62(val[0..3], out employeeId);
			punnetIdOk = Base62.Int32TryParseBase62(val[3..4], out punnetTypeId);
			sequenceOk = Base62.Int32TryParseBase62(val[4..], out sequence);
		}
		else
		{
			employeeIdOk = false;
			punnetIdOk = false;
			sequenceOk = false;
			// The zeros only satisfy definite assignment; any other length fails all three checks
			// and throws below.
			employeeId = punnetTypeId = sequence = 0;
		}
		// The checks run in segment order, so the exception names the first part that failed to
		// parse and puts the trimmed label in its message.
		if (!employeeIdOk) throw new ArgumentOutOfRangeException("emp", "label:" + val);

		if (!punnetIdOk) throw new ArgumentOutOfRangeException("pun", "label:" + val);

		if (!sequenceOk) throw new ArgumentOutOfRangeException("seq", "label:" + val);

		return new(employeeId, punnetTypeId, sequence);
	}

	public static PunnetTag FromLabel(string label)
	{
		var vals = ParseLabel(label);
		return new PunnetTag(vals.emp, vals.pun, vals.seq);
	}
}
