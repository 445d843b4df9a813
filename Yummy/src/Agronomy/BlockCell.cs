/*
 * Holds one version of a cell within a block row in a protobuf contract numbered 1 to 9, with its
 * own effective and optional expiry dates, a length and an optional cultivar. CultivarName is left
 * out of the contract and is set later by NameCultivar. The static date helpers hand the cells to
 * YummyEffectiveDateUtil with the composite (RowId, CellNumber) tuple as the key selector.
 */
using ProtoBuf;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Agronomy;

[ProtoContract]
public class BlockCell
{
    /// <summary>
    /// Leaves every property at its default.
    /// </summary>
    private BlockCell()
    {
    }

    public BlockCell(int cellId, int rowId, int cellNumber, string? cellName, DateTime effectiveDate, DateTime? expiryDate, Guid? cultivarGuid, int lengthM, int? plantCount)
    {
        CellId = cellId;
        RowId = rowId;
        CellNumber = cellNumber;
        CellName = cellName;
        EffectiveDate = effectiveDate;
        ExpiryDate = expiryDate;
        CultivarGuid = cultivarGuid;
        LengthM = lengthM;
        PlantCount = plantCount;
    }

    [ProtoMember(1)]
    public int CellId { get; private set;}

    [ProtoMember(2)]
    public int RowId { get; private set;}

    [ProtoMember(3)]
    public int CellNumber { get; private set;}

    [ProtoMember(4)]
    public string? CellName { get; private set;}

    [ProtoMember(5)]
    public DateTime EffectiveDate {get; private set;}

    [ProtoMember(6)]
    public DateTime? ExpiryDate {get; private set;}

    [ProtoMember(7)]
    public Guid? CultivarGuid { get; private set;}

    [ProtoMember(8)]
    public int LengthM { get; private set; }

    [ProtoMember(9)]
    public int? PlantCount { get; private set; }

    [ProtoIgnore]
    public string? CultivarName { get; private set; }

    [ProtoIgnore]
    public string DisplayName => GetDisplayName(CellName, CellNumber);

    /// <summary>
    /// When CultivarGuid is null, the predicate is false for every cultivar, so the name becomes
    /// "unknown", just as when no guid matches.
    /// </summary>
    public void NameCultivar(IEnumerable<Cultivar> cults)
    {
        var cult = cults.FirstOrDefault(a => CultivarGuid.HasValue && a.CultivarGuid == CultivarGuid.Value);
        CultivarName = cult == null ? "unknown" : cult.Description;
    }

    /// <summary>
    /// Two cells are equal when RowId, CellId and CellNumber all match; dates, name, length and
    /// cultivar are ignored, and an instance of a derived type never equals a BlockCell.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        var cell = (BlockCell)obj;
        return RowId == cell.RowId && CellId == cell.CellId && CellNumber == cell.CellNumber;
    }

    /// <summary>
    /// Combines the same three fields as Equals, in the same order, which keeps hashes consistent
    /// with equality.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = -2078628104;
        hash = (hash * -1521134295) + RowId.GetHashCode();
        hash = (hash * -1521134295) + CellId.GetHashCode();
        hash = (hash * -1521134295) + CellNumber.GetHashCode();
        return hash;
    }

    /// <summary>
    /// Null or empty names fall back to the number: ("", 3) gives "Cell 3".
    /// </summary>
    public static string GetDisplayName(string? name, int cellNumber)
    {
        if (!string.IsNullOrEmpty(name))
        {
            return name;
        }

        return $"Cell {cellNumber}";
    }

    /// <summary>
    /// Matches on RowId, not CellId, so the result is the display name of the first cell in the
    /// sequence that lies on that row, or null if none does.
    /// </summary>
    public static string? GetDisplayName(int rowId, IEnumerable<BlockCell> cells)
    {
        var cell = cells.Where(a => a.RowId == rowId).FirstOrDefault();
        if (cell == null)
        {
            return null;
        }

        return GetDisplayName(cell.CellName, cell.CellNumber);
    }

    /// <summary>
    /// The tuple's first element is named Row but holds the BlockCell itself, paired with the
    /// expiry date returned by the utility.
    /// </summary>
    public static IEnumerable<(BlockCell Row, DateTime? ExpiryDate)> MatchExpiry(IEnumerable<BlockCell> blockCells)
    {
        // Versions of a cell are grouped by RowId and CellNumber, so cells with the same number on
        // different rows fall in separate groups.
        return YummyEffectiveDateUtil.MatchExpiryDates(blockCells,
                                                       a => a.EffectiveDate,
                                                       a => (a.RowId, a.CellNumber),
                                                       a => a.ExpiryDate);
    }

    public static IEnumerable<BlockCell> FindActiveOnDate(IEnumerable<BlockCell> blockCells, DateTime asOfDate)
    {
        return YummyEffectiveDateUtil.FindItemsEffectiveOnDate(blockCells,
                                                               asOfDate,
                                                               a => a.EffectiveDate,
                                                               a => (a.RowId, a.CellNumber),
                                                               a => a.ExpiryDate);
    }

    /// <summary>
    /// Uses the same (RowId, CellNumber) key as the other three helpers, so all four key cells the
    /// same way.
    /// </summary>
    public static IEnumerable<BlockCell> FindActiveDuringPeriod(IEnumerable<BlockCell> blockCells, DateTime periodStart, DateTime periodEnd)
    {
        return YummyEffectiveDateUtil.FindItemsActiveDuringPeriod(blockCells,
                                                                  periodStart,
                                                                  periodEnd,
                                                                  a => a.EffectiveDate,
                                                                  a => (a.RowId, a.CellNumber),
                                                                  a => a.ExpiryDate);
    }

    public static IEnumerable<BlockCell> FindActiveSince(IEnumerable<BlockCell> blockCells, DateTime since)
    {
        return YummyEffectiveDateUtil.FindItemsActiveSince(blockCells,
                                                           since,
                                                           a => a.EffectiveDate,
                                                           a => (a.RowId, a.CellNumber),
                                                           a => a.ExpiryDate);
    }
}
