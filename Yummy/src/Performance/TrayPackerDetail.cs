namespace Yummy.Performance;

/// <summary>
/// Trays one packer packed of one punnet type on a single work day, keyed by the punnet type id.
/// </summary>
public class TrayPackerDetail
{
	public TrayPackerDetail(DateTime workDate, int employeeId, int punnetTypeId, int trays)
	{
		WorkDate = workDate;
		EmployeeId = employeeId;
		PunnetTypeId = punnetTypeId;
		Trays = trays;
	}

	public DateTime WorkDate { get; private set; }
	public int EmployeeId { get; private set; }
	public int PunnetTypeId { get; private set; }
	public int Trays { get; private set; }
}
