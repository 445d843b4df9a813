/*
 * Display model for a printable punnet tag, holding the encoded barcode value, the label text, and
 * the employee, punnet type and sequence as strings. GetBarcode parses those strings back to
 * integers and rebuilds the barcode through PunnetTag.MakeLabel.
 */
using Yummy.Hardware;

namespace Yummy.Packing.PunnetScanning;

public class PunnetTagViewModel(
	string barcodeEncodedValue,
	string barcodeLabel,
	string employeeId,
	string? employeeName,
	string punnetTypeId,
	string punnetTypeDescription,
	string sequenceNumber
)
{
	public string BarcodeEncodedValue { get; private set; } = barcodeEncodedValue;
	public string BarcodeEncodedWithStartAndStop { get; private set; }
	public string BarcodeLabel { get; private set; } = barcodeLabel;
	public string EmployeeId { get; private set; } = employeeId;
	public string? EmployeeName { get; private set; } = employeeName;
	public string PunnetTypeId { get; private set; } = punnetTypeId;
	public string PunnetTypeDescription { get; private set; } = punnetTypeDescription;
	public string SequenceNumber { get; private set; } = sequenceNumber;

	/// <summary>
	/// Each field must parse with int.TryParse, or an ArgumentException names the first bad one. A
	/// value that parses but is negative or too wide, such as "-1", passes here and then makes
	/// MakeLabel throw OverflowException.
	/// </summary>
	public Scancode GetBarcode()
	{
		if (!int.TryParse(EmployeeId, out int employeeId))
		{
			throw new ArgumentException("Incorrect emloyee id: " + EmployeeId);
		}
		if (!int.TryParse(PunnetTypeId, out int punnetTypeId))
		{
			throw new ArgumentException("Incorrect punnet type id: " + PunnetTypeId);
		}
		if (!int.TryParse(SequenceNumber, out int sequenceNumber))
		{
			throw new ArgumentException("Incorrect sequence id: " + SequenceNumber);
		}
		return PunnetTag.MakeLabel(employeeId, punnetTypeId, sequenceNumber);
	}
}
