using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Agronomy;

/// <summary>
/// Information about what is planted within a block at a point in time.
/// </summary>
[ProtoContract]
public class BlockRowDto
{
	/// <summary>
	/// Parameterless constructor for protobuf-net. Cells starts empty so that a message without
	/// cells still gives a list.
	/// </summary>
	private BlockRowDto() {
		Cells = new List<BlockCell>();
	}

	/// <summary>
	/// Create a new block row description for a point in time.
	/// </summary>
	/// <param name="rowId"></param>
	/// <param name="blockId"></param>
	/// <param name="rowNumber"></param>
	/// <param name="rowName"></param>
	/// <param name="effectiveDate"></param>
	/// <param name="expiryDate"></param>
	/// <param name="cultivarGuid"></param>
	/// <param name="bay"></param>
	/// <param name="lengthM"></param>
	/// <param name="plantCount"></param>
	public BlockRowDto(int rowId, int blockId, int rowNumber, string? rowName, DateTime effectiveDate, DateTime? expiryDate, Guid? cultivarGuid, string? bay,
							int lengthM, int? plantCount) {
		RowId = rowId;
		BlockId = blockId;
		RowNumber = rowNumber;
		RowName = rowName;
		EffectiveDate = effectiveDate;
		ExpiryDate = expiryDate;
		CultivarGuid = cultivarGuid;
		Bay = bay;
		LengthM = lengthM;
		PlantCount = plantCount;
	}

	/// <summary>
	/// an id that identifies this row. Meant for internal use.
	/// </summary>
	[ProtoMember(1)]
	public int RowId { get; private set; }

	/// <summary>
	/// The block this row of plants is in.
	/// </summary>
	[ProtoMember(2)]
	public int BlockId { get; private set; }

	/// <summary>
	/// The number of the row in the block.
	/// </summary>
	[ProtoMember(3)]
	public int RowNumber { get; private set; }

	/// <summary>
	/// The name of the row in the block, if it has one.
	/// </summary>
	[ProtoMember(4)]
	public string? RowName { get; private set; }

	/// <summary>
	/// The date this description becomes effective.
	/// </summary>
	[ProtoMember(5)]
	public DateTime EffectiveDate { get; private set; }

	/// <summary>
	/// The date this description expires.
	/// </summary>
	[ProtoMember(6)]
	public DateTime? ExpiryDate { get; private set; }

	/// <summary>
	/// The Id of the plants grown in this row.
	/// </summary>
	[ProtoMember(7)]
	public Guid? CultivarGuid { get; private set; }

	/// <summary>
	/// Any bay name at that point in time.
	/// </summary>
	[ProtoMember(8)]
	public string? Bay { get; private set; }

	/// <summary>
	/// The length in meters of this row.
	/// </summary>
	[ProtoMember(9)]
	public int LengthM { get; private set; }

	/// <summary>
	/// The number of plants in this row.
	/// </summary>
	[ProtoMember(10)]
	public int? PlantCount { get; private set; }

	/// <summary>
	/// the cells in this row.
	/// </summary>
	[ProtoMember(11)]
	public IEnumerable<BlockCell>? Cells { get; private set; }


	/// <summary>
	/// Stores a copy of the cells. Null becomes an empty list.
	/// </summary>
	public void SetCells(IEnumerable<BlockCell>? cells) {
		Cells = cells?.ToList() ?? new List<BlockCell>();
	}

	/// <summary>
	/// Builds a BlockRow from the transfer data. CultivarName is not carried over, so NameCultivar
	/// must be called on the result.
	/// </summary>
	public BlockRow ToReal() {
		return new BlockRow(RowId, BlockId, RowNumber, RowName, EffectiveDate, ExpiryDate, CultivarGuid, Bay, LengthM, PlantCount, Cells ?? new List<BlockCell>());
	}

	/// <summary>
	/// Cells go through SetCells so that the DTO holds its own list instead of sharing the row's.
	/// </summary>
	public static BlockRowDto FromReal(BlockRow row) {
		var a = new BlockRowDto(row.RowId, row.BlockId, row.RowNumber, row.RowName, row.EffectiveDate, row.ExpiryDate, row.CultivarGuid, row.Bay,row.LengthM,row.PlantCount);
		a.SetCells(row.Cells);
		return a;
	}


}
