/*
 * Represents one scanned container: who picked it, which unit, how full it was, its net and empty
 * weights, and the block, row and cell it came from. A record is built either directly or through
 * FromWorkerTag. It can then be adjusted with SetFill, FixBlock and AddWarning. ToPure turns it
 * into a stored PickRecord, taking time, station and cage from the enclosing PickRecordAddedEvent.
 */
using Yummy.Types;
using Yummy.Work;

namespace Yummy.Picking;

public class ScannedPickRecord
{
    public ScannedPickRecord(
        Guid pickRecordGuid,
        int employeeId,
        (int? seq, Guid verification) sequenceNumber,
        int unitId,
        int fillFactorNumerator,
        int fillFactorDenominator,
        float netWeight,
        float emptyWeight,
        int blockId,
        int? rowId,
        int? cellId,
        int containerCount,
        IEnumerable<string> warnings,
        IEnumerable<(int trayNumber, Guid trayGuid)>? trays = null)
    {
        this.PickRecordGuid = pickRecordGuid;
        this.EmployeeId = employeeId;
        this.SequenceNumber = sequenceNumber;
        this.UnitId = unitId;
        this.FillFactorNumerator = fillFactorNumerator;
        this.FillFactorDenominator = fillFactorDenominator;
        this.NetWeight = netWeight;
        this.EmptyWeight = emptyWeight;
        this.BlockId = blockId;
        this.RowId = rowId;
        this.CellId = cellId;
        this.ContainerCount = containerCount;
        // Copies warnings into a new list, so AddWarning never alters the caller's sequence. A
        // null argument becomes an empty list.
        this.warnings = warnings == null ? [] : [.. warnings];
        // Trays are copied the same way, and a null argument means no trays.
        Trays = trays == null ? [] : [.. trays];
    }

    public Guid PickRecordGuid { get; private set; }
    public int EmployeeId { get; private set; }
    /// <summary>
    /// The seq part may be null when it comes from a worker tag without a sequence. The
    /// verification Guid is generated alongside it.
    /// </summary>
    public (int? seq, Guid verification) SequenceNumber { get; private set; }
    public int UnitId { get; private set; }
    public int FillFactorNumerator { get; private set; }
    public int FillFactorDenominator { get; private set; }
    public float NetWeight { get; private set; }
    public float EmptyWeight { get; private set; }
    public int BlockId { get; private set; }
    public int? RowId { get; private set; }
    public int? CellId { get; private set; }
    public int ContainerCount { get; private set; }
    private List<string> warnings;
    public IEnumerable<string> Warnings => warnings;
    public IEnumerable<(int trayNumber, Guid trayGuid)> Trays { get; private set; }

    /// <summary>
    /// Replaces the fill fraction and recomputes NetWeight from it, leaving EmptyWeight alone. For
    /// example, 75/100 with fullFruitWeight 2.0 gives NetWeight 1.5.
    /// </summary>
    public void SetFill(int fillFactorNumerator, int fillFactorDenominator, float fullFruitWeight)
    {
        FillFactorNumerator = fillFactorNumerator;
        FillFactorDenominator = fillFactorDenominator;
        // Must come after the two assignments above, because GetFillFactor reads the new numerator
        // and denominator.
        NetWeight = this.GetFillFactor() * fullFruitWeight;
    }

    public void FixBlock(int newBlockId)
    {
        BlockId = newBlockId;
    }

    /// <summary>
    /// Uses float division, so a zero denominator yields infinity or NaN instead of throwing. That
    /// value then flows into NetWeight through SetFill.
    /// </summary>
    public float GetFillFactor() => (float)FillFactorNumerator / (float)FillFactorDenominator;

    /// <summary>
    /// This is the only way the warnings list grows after construction.
    /// </summary>
    public void AddWarning(string warning) => warnings.Add(warning);

    /// <summary>
    /// Builds a full-fill (100/100), single-container record for the first unit in the tray
    /// definition's range. It gets fresh Guids for the record and for the sequence verification,
    /// and has no warnings or trays.
    /// </summary>
    public static ScannedPickRecord FromWorkerTag(WorkerTag tag, TrayDefinition trayDef, int blockId, int? rowId = null, int? cellId = null)
    {
        Guid pickRecordGuid = Guid.NewGuid();
        int employeeId = tag.EmployeeId;
        (int? seq, Guid verification) sequenceNumber = (tag.Sequence, Guid.NewGuid());
        int unitId = trayDef.RangeStart;
        int fillFactorNumerator = 100; // Default full fill
        int fillFactorDenominator = 100;
        // A tray definition without a fruit weight gives NetWeight 0.
        float netWeight = (float)(trayDef.FruitWeight ?? 0);
        float emptyWeight = trayDef.EmptyWeight;
        int containerCount = 1;

        IEnumerable<string> warnings = Array.Empty<string>();
        IEnumerable<(int trayNumber, Guid trayGuid)> trays = Array.Empty<(int trayNumber, Guid trayGuid)>();

        return new ScannedPickRecord(
            pickRecordGuid,
            employeeId,
            sequenceNumber,
            unitId,
            fillFactorNumerator,
            fillFactorDenominator,
            netWeight,
            emptyWeight,
            blockId,
            rowId,
            cellId,
            containerCount,
            warnings,
            trays);
    }

    /// <summary>
    /// Passes null for the first and last PickRecord arguments. PickedAt, StationName and Cage come
    /// from the event, not from this record.
    /// </summary>
    public PickRecord ToPure(PickRecordAddedEvent msg)
    {
        // Convert ScannedPickRecord to PickRecord for storage
        return new PickRecord(
            null,
            PickRecordGuid,
            EmployeeId,
            msg.PickedAt,
            UnitId,
            FillFactorNumerator,
            FillFactorDenominator,
            (float)NetWeight,
            (float)EmptyWeight,
            ContainerCount,
            BlockId,
            RowId,
            CellId,
            msg.StationName,
            msg.Cage,
            null);
    }
}
