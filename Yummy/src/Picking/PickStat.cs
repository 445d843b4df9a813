/*
 * Carries pick statistics in two shapes. PickStat holds one pick record with its block, row, cell,
 * cultivar, location, unit and weight figures mostly as ids and raw values. PickStatDisplay holds
 * the same figures and adds readable names and numbers for block, row, cell, division, cultivar,
 * location and containers, plus a payslip id and an empty weight. Both take every value through
 * one positional constructor and expose it through private setters that nothing else in either
 * class calls, so an instance never changes once built. Neither type checks or computes anything,
 * and each value, null strings included, is stored exactly as given.
 */
namespace Yummy.Picking;

public class PickStat
{
	/// <summary>
	/// Parameters share the properties' names, so the this. prefix is what makes each line assign
	/// the property; without it each line would assign the parameter to itself and leave the
	/// property at its default.
	/// </summary>
	public PickStat(Guid RecordGuid, int RecordId, int EmployeeId, DateTime PickedAt, string StationName, int BlockId, int? RowId, int? CellId, int? Cage, string DivisionCode, Guid CultivarGuid, int LocationId, int UnitId,string UnitName, bool IsRubbish, float GrossWeight, float NetWeight, float ContainerCount, float FullTrayCount, float? InnerCount, PickTable Table)
	{
		this.RecordGuid = RecordGuid;
		this.RecordId = RecordId;
		this.EmployeeId = EmployeeId;
		this.PickedAt = PickedAt;
		this.StationName = StationName;
		this.BlockId = BlockId;
		this.RowId = RowId;
		this.CellId = CellId;
		this.Cage = Cage;
		this.DivisionCode = DivisionCode;
		this.CultivarGuid = CultivarGuid;
		this.LocationId = LocationId;
		this.UnitId = UnitId;
		this.UnitName = UnitName;
		this.IsRubbish = IsRubbish;
		this.GrossWeight = GrossWeight;
		this.NetWeight = NetWeight;
		this.ContainerCount = ContainerCount;
		this.FullTrayCount = FullTrayCount;
		this.InnerCount = InnerCount;
		this.Table = Table;
	}

	public Guid  RecordGuid { get; private set; }
	public int  RecordId  { get; private set; }
	public int EmployeeId  { get; private set; }
	public DateTime PickedAt  { get; private set; }
	public string StationName  { get; private set; }
	public int BlockId  { get; private set; }
	/// <summary>
	/// Row, cell and cage are nullable here and may be absent while the block id is always
	/// required.
	/// </summary>
	public int? RowId  { get; private set; }
	public int? CellId  { get; private set; }
	public int? Cage  { get; private set; }
	public string DivisionCode  { get; private set; }
	public Guid CultivarGuid  { get; private set; }
	public int LocationId  { get; private set; }
	public int UnitId  { get; private set; }
	public string UnitName  { get; private set; }
	public bool IsRubbish  { get; private set; }
	public float GrossWeight  { get; private set; }
	public float NetWeight  { get; private set; }
	public float ContainerCount  { get; private set; }
	public float FullTrayCount  { get; private set; }
	/// <summary>
	/// Nullable here but a plain float in PickStatDisplay, so building a display object from this
	/// one needs a value chosen for the null case.
	/// </summary>
	public float? InnerCount  { get; private set; }
	public PickTable Table  { get; private set; }
}

/// <summary>
/// Display-ready version of PickStat that keeps every id alongside the matching name or number.
/// </summary>
public class PickStatDisplay
{
	/// <summary>
	/// Positional and long, so arguments of the same type, such as the five floats or the string
	/// names, can be swapped without any compiler error; match the order to the parameter list.
	/// </summary>
	public PickStatDisplay(Guid RecordGuid, int RecordId, int EmployeeId, DateTime PickedAt, string StationName, int BlockId, int? RowId, int? CellId, int FieldNumber, int? RowNumber, int? CellNumber,
		string BlockName, string RowName, string CellName, int? Cage, int? PayslipId, string DivisionCode, string DivisionName, Guid CultivarGuid, string CultivarName, int LocationId, string LocationName,
		 int UnitId, string UnitName, bool IsRubbish, float GrossWeight, float NetWeight, float EmptyWeight, float ContainerCount, float FullTrayCount, float InnerCount, string OuterContainerName, string InnerContainerName, 
		 PickTable Table)
	{
		this.RecordGuid = RecordGuid;
		this.RecordId = RecordId;
		this.EmployeeId = EmployeeId;
		this.PickedAt = PickedAt;
		this.StationName = StationName;
		this.BlockId = BlockId;
		this.RowId = RowId;
		this.CellId = CellId;
		this.FieldNumber = FieldNumber;
		this.RowNumber = RowNumber;
		this.CellNumber = CellNumber;
		this.BlockName = BlockName;
		this.RowName = RowName;
		this.CellName = CellName;
		this.Cage = Cage;
		// Nullable because a pick may not yet be tied to a payslip; PickStat has no such field.
		this.PayslipId = PayslipId;
		this.DivisionCode = DivisionCode;
		this.DivisionName = DivisionName;
		this.CultivarGuid = CultivarGuid;
		this.CultivarName = CultivarName;
		this.LocationId = LocationId;
		this.LocationName = LocationName;
		this.UnitId = UnitId;
		this.UnitName = UnitName;
		this.IsRubbish = IsRubbish;
		this.GrossWeight = GrossWeight;
		this.NetWeight = NetWeight;
		this.EmptyWeight = EmptyWeight;
		this.ContainerCount = ContainerCount;
		this.FullTrayCount = FullTrayCount;
		this.InnerCount = InnerCount;
		this.OuterContainerName = OuterContainerName;
		this.InnerContainerName = InnerContainerName;
		this.Table = Table;
	}

	public Guid  RecordGuid { get; private set; }
	public int  RecordId  { get; private set; }
	public int EmployeeId  { get; private set; }
	public DateTime PickedAt  { get; private set; }
	public string StationName  { get; private set; }
	public int BlockId  { get; private set; }
	public int? RowId  { get; private set; }
	public int? CellId  { get; private set; }
	/// <summary>
	/// FieldNumber is required while RowNumber and CellNumber follow the nullability of RowId and
	/// CellId.
	/// </summary>
	public int FieldNumber  { get; private set; }
	public int? RowNumber  { get; private set; }
	public int? CellNumber  { get; private set; }
	public string BlockName  { get; private set; }
	public string RowName  { get; private set; }
	public string CellName  { get; private set; }
	public int? Cage  { get; private set; }
	public int? PayslipId  { get; private set; }
	public string DivisionCode  { get; private set; }
	public string DivisionName  { get; private set; }
	public Guid CultivarGuid  { get; private set; }
	public string CultivarName  { get; private set; }
	public int LocationId  { get; private set; }
	public string LocationName  { get; private set; }
	public int UnitId  { get; private set; }
	public string UnitName  { get; private set; }
	public bool IsRubbish  { get; private set; }
	public float GrossWeight  { get; private set; }
	public float NetWeight  { get; private set; }
	/// <summary>
	/// EmptyWeight exists only on the display type.
	/// </summary>
	public float EmptyWeight  { get; private set; }
	public float ContainerCount  { get; private set; }
	public float FullTrayCount  { get; private set; }
	/// <summary>
	/// Not nullable, unlike PickStat.InnerCount.
	/// </summary>
	public float InnerCount  { get; private set; }
	public string OuterContainerName  { get; private set; }
	public string InnerContainerName  { get; private set; }
	public PickTable Table  { get; private set; }
}
