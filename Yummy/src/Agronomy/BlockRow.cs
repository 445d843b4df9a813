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
public class BlockRow {
    /// <summary>
    /// Parameterless constructor for protobuf-net. Cells starts empty so that a message without
    /// cells still gives a list.
    /// </summary>
    private BlockRow() {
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
    /// <param name="cells"></param>
    public BlockRow(int rowId, int blockId, int rowNumber, string? rowName, DateTime effectiveDate, DateTime? expiryDate, Guid? cultivarGuid, string? bay,
							int lengthM, int? plantCount, IEnumerable<BlockCell>? cells = null) {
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
        // Cells are copied into a new list, so later changes to the passed sequence do not show in
        // this row.
        Cells = cells?.ToList() ?? new List<BlockCell>();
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
    /// The name of the cultivar grown in this block row.
    /// </summary>
    [ProtoIgnore]
    public string? CultivarName { get; private set; }

    /// <summary>
    /// a name for this row, or a generated one if none is given.
    /// </summary>
    [ProtoIgnore]
    public string? DisplayName => GetDisplayName(RowName, RowNumber);

    /// <summary>
    /// the cells in this row.
    /// </summary>
    [ProtoMember(11)]
    public IEnumerable<BlockCell>? Cells { get; private set; }

    /// <summary>
    /// Sets CultivarName from the first cultivar with a matching guid. With no cultivar guid, or no
    /// match, the name becomes "unknown". CultivarName is not serialized, so this must be called
    /// again after deserializing.
    /// </summary>
    public void NameCultivar(IEnumerable<Cultivar> cults) {
        var c = cults.FirstOrDefault(a => CultivarGuid switch { var guid when guid is not null => a.CultivarGuid == guid, _ => false });
        CultivarName = c is null ? "unknown" : c.Description;
    }

    /// <summary>
    /// Rows are equal when block, row id and row number match. Dates, cultivar and cells are
    /// ignored, so two descriptions of the same row at different times compare equal.
    /// </summary>
    public override bool Equals(object? obj) {
        if (obj is null || GetType() != obj.GetType()) {
            return false;
        }

        var a = (BlockRow)obj;
        return BlockId == a.BlockId && RowId == a.RowId && RowNumber == a.RowNumber;
    }

    /// <summary>
    /// Hashes the same three values Equals compares. Keep the two methods in step.
    /// </summary>
    public override int GetHashCode() {
        unchecked {
            var hashCode = -2078628104;
            hashCode = hashCode * -1521134295 + BlockId.GetHashCode();
            hashCode = hashCode * -1521134295 + RowId.GetHashCode();
            hashCode = hashCode * -1521134295 + RowNumber.GetHashCode();
            return hashCode;
        }
    }

    /// <summary>
    /// An empty name counts as missing. For example, row number 7 with no name gives "Row 7".
    /// </summary>
    public static string GetDisplayName(string? name, int rowNumber) {
        if (!string.IsNullOrEmpty(name)) {
            return name;
        }
        return $"Row {rowNumber}";
    }

    /// <summary>
    /// Returns null when no row has the id. If several rows match, the first in sequence order
    /// wins.
    /// </summary>
    public static string? GetDisplayName(int rowId, IEnumerable<BlockRow> rows) {
        var f = rows.Where(a => a.RowId == rowId).FirstOrDefault();
        if (f is null) { return null; }
        return GetDisplayName(f.RowName, f.RowNumber);
    }

    /// <summary>
    /// Given a an IEnumerable of blockRows, match them up so that effective dates and expiry dates match.
    /// </summary>
    /// <param name="blockRows"></param>
    /// <returns>An IEnumerable of tuples. Item1 is the blockRow, Item2 is the datetime of the next effective date or null if one doesn't exist.</returns>
    public static IEnumerable<(BlockRow blockRow, DateTime? newExpiry)> MatchExpiry(IEnumerable<BlockRow> blockRows) {
		// Rows are grouped by RowNumber, so descriptions of the same row number over time are
		// matched against each other.
		return YummyEffectiveDateUtil.MatchExpiryDates<BlockRow>(
			blockRows,
			a => a.EffectiveDate,
			a => a.RowNumber,
			a => a.ExpiryDate);
	}

	/// <summary>
	/// Finds the descriptions in effect on the date, with rows keyed by RowNumber.
	/// </summary>
	public static IEnumerable<BlockRow> FindActiveOnDate(IEnumerable<BlockRow> blockRows, DateTime asOfDate) {
		return YummyEffectiveDateUtil.FindItemsEffectiveOnDate(
			blockRows,
			asOfDate,
			a => a.EffectiveDate,
			a => a.RowNumber,
			a => a.ExpiryDate
		);
	}

	/// <summary>
	/// Finds the descriptions active at any point between the two dates, with rows keyed by
	/// RowNumber.
	/// </summary>
	public static IEnumerable<BlockRow> FindActiveDuringPeriod(IEnumerable<BlockRow> blockRows, DateTime periodStart, DateTime periodEnd) {
		return YummyEffectiveDateUtil.FindItemsActiveDuringPeriod(
			blockRows,
			periodStart,
			periodEnd,
			a=>a.EffectiveDate,
			a=>a.RowNumber,
			a=>a.ExpiryDate
		);
	}

	/// <summary>
	/// Finds the descriptions active at any time from the given date on, with rows keyed by
	/// RowNumber.
	/// </summary>
	public static IEnumerable<BlockRow> FindActiveSince(IEnumerable<BlockRow> blockRows, DateTime since) {
		return YummyEffectiveDateUtil.FindItemsActiveSince(
			blockRows,
			since,
			a=>a.EffectiveDate,
			a=>a.RowNumber,
			a=>a.ExpiryDate
		);
	}
}
