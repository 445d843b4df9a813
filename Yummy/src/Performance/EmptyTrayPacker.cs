/*
 * Holds one packer's figures for a single work date, including hours, warnings, experience, names
 * and waste. The constructor sets every value once, and the private setters keep them read-only
 * outside the class.
 */
namespace Yummy.Performance;

public class EmptyTrayPacker
{
	/// <summary>
	/// The hours, experience and waste values are nullable, so callers can pass null when there is
	/// no figure; the counts and names must always be given.
	/// </summary>
	public EmptyTrayPacker(DateTime workDate, int employeeId, double? hoursPacking, int warningsReceived, int warningsIssued, int? experience, string contractorName, string employeeName, double? wasteKgs)
	{
		EmployeeId = employeeId;
		WorkDate = workDate;
		HoursPacking = hoursPacking;
		WarningsReceived = warningsReceived;
		WarningsIssued = warningsIssued;
		Experience = experience;
		ContractorName = contractorName;
		EmployeeName = employeeName;
		WasteKgs = wasteKgs;
	}

	public int EmployeeId { get; private set; }
	public DateTime WorkDate { get; private set; }
	public double? HoursPacking { get; private set; }
	public int WarningsReceived { get; private set; }
	public int WarningsIssued { get; private set; }
	public int? Experience { get; private set; }
	public string ContractorName { get; private set; }
	public string EmployeeName { get; private set; }
	public double? WasteKgs { get; private set; }
}
