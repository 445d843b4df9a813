/*
 * Stores one pick event as an immutable protobuf-net record. The public constructor copies each
 * argument into its init-only property, while deserialization uses the private constructor and
 * sets properties by field number.
 */
#nullable enable

using System;
using ProtoBuf;

namespace Yummy.Picking;

[ProtoContract]
public record PickRecord
{
	/// <summary>
	/// Lets protobuf-net create an empty instance before it assigns the members read from the
	/// stream.
	/// </summary>
	private PickRecord()
	{
	}

	/// <summary>
	/// Arguments are stored exactly as given, with no validation.
	/// </summary>
	public PickRecord(
		int? pickRecordId,
		Guid pickRecordGuid,
		int employeeId,
		DateTimeOffset pickedAt,
		int unitId,
		int fillFactorNumerator,
		int fillFactorDenominator,
		float netWeight,
		float emptyWeight,
		int containerCount,
		int blockId,
		int? rowId,
		int? cellId,
		string stationName,
		int? cage,
		int? payslipId)
	{
		PickRecordId = pickRecordId;
		PickRecordGuid = pickRecordGuid;
		EmployeeId = employeeId;
		PickedAt = pickedAt;
		UnitId = unitId;
		FillFactorNumerator = fillFactorNumerator;
		FillFactorDenominator = fillFactorDenominator;
		NetWeight = netWeight;
		EmptyWeight = emptyWeight;
		ContainerCount = containerCount;
		BlockId = blockId;
		RowId = rowId;
		CellId = cellId;
		StationName = stationName;
		Cage = cage;
		PayslipId = payslipId;
	}

	/// <summary>
	/// Tags 1 to 16 make up the wire format; renumbering or reusing one stops earlier serialized
	/// data from being read correctly.
	/// </summary>
	[ProtoMember(1)]
	public int? PickRecordId { get; init; }

	[ProtoMember(2)]
	public Guid PickRecordGuid { get; init; }

	[ProtoMember(3)]
	public int EmployeeId { get; init; }

	[ProtoMember(4)]
	public DateTimeOffset PickedAt { get; init; }

	[ProtoMember(5)]
	public int UnitId { get; init; }

	[ProtoMember(6)]
	public int FillFactorNumerator { get; init; }

	/// <summary>
	/// Stored apart from the numerator; nothing here divides, so a zero is kept as given.
	/// </summary>
	[ProtoMember(7)]
	public int FillFactorDenominator { get; init; }

	[ProtoMember(8)]
	public float NetWeight { get; init; }

	[ProtoMember(9)]
	public float EmptyWeight { get; init; }

	[ProtoMember(10)]
	public int ContainerCount { get; init; }

	[ProtoMember(11)]
	public int BlockId { get; init; }

	[ProtoMember(12)]
	public int? RowId { get; init; }

	[ProtoMember(13)]
	public int? CellId { get; init; }

	[ProtoMember(14)]
	public string StationName { get; init; }

	[ProtoMember(15)]
	public int? Cage { get; init; }

	[ProtoMember(16)]
	public int? PayslipId { get; init; }
}
