/*
 * Holds one tray picked by a team as a record whose init-only properties are set by the full
 * constructor, or by protobuf-net through the private one using member numbers 1 to 14.
 */
#nullable enable

using System;
using ProtoBuf;

namespace Yummy.Picking;

/// <summary>
/// One tray picked by a team (from a team tag scan). Columns as in the client table TeamPick.
/// </summary>
[ProtoContract]
public record TeamPick
{
	/// <summary>
	/// Parameterless constructor for the serializer to fill; it leaves each property at its
	/// default, with StationName as an empty string.
	/// </summary>
	private TeamPick()
	{
	}

	/// <summary>
	/// Assigns every argument unchanged; no value is checked or converted here.
	/// </summary>
	public TeamPick(
		Guid teamPickGuid,
		int? teamPickId,
		int teamId,
		int locationId,
		int? sequenceNumber,
		DateTimeOffset pickedAt,
		int trayNumber,
		int fillFactorNumerator,
		int fillFactorDenominator,
		float netWeight,
		float emptyWeight,
		int fieldNumber,
		string stationName,
		int? batchUnitNumber)
	{
		TeamPickGuid = teamPickGuid;
		TeamPickId = teamPickId;
		TeamId = teamId;
		LocationId = locationId;
		SequenceNumber = sequenceNumber;
		PickedAt = pickedAt;
		TrayNumber = trayNumber;
		FillFactorNumerator = fillFactorNumerator;
		FillFactorDenominator = fillFactorDenominator;
		NetWeight = netWeight;
		EmptyWeight = emptyWeight;
		FieldNumber = fieldNumber;
		StationName = stationName;
		BatchUnitNumber = batchUnitNumber;
	}

	/// <summary>
	/// Protobuf member numbers identify the fields in serialized data, so changing or reusing one
	/// breaks reading data already written.
	/// </summary>
	[ProtoMember(1)] public Guid TeamPickGuid { get; init; }
	[ProtoMember(2)] public int? TeamPickId { get; init; }
	[ProtoMember(3)] public int TeamId { get; init; }
	[ProtoMember(4)] public int LocationId { get; init; }
	[ProtoMember(5)] public int? SequenceNumber { get; init; }
	[ProtoMember(6)] public DateTimeOffset PickedAt { get; init; }
	[ProtoMember(7)] public int TrayNumber { get; init; }
	[ProtoMember(8)] public int FillFactorNumerator { get; init; }
	[ProtoMember(9)] public int FillFactorDenominator { get; init; }
	[ProtoMember(10)] public float NetWeight { get; init; }
	[ProtoMember(11)] public float EmptyWeight { get; init; }
	[ProtoMember(12)] public int FieldNumber { get; init; }
	[ProtoMember(13)] public string StationName { get; init; } = "";
	[ProtoMember(14)] public int? BatchUnitNumber { get; init; }
}
