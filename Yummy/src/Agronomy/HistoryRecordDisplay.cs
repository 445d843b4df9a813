namespace Yummy.Agronomy;

/// <summary>
/// A single leaf displayed in the Leaf History tab or team record table.
/// </summary>
/// <remarks>
/// <para>
/// This is a display-layer projection — it combines data from multiple sources
/// (pick events, block names, unit detail variants) into one flat object for
/// rendering. It is not persisted directly.
/// </para>
/// </remarks>
/// <param name="RecordId">Server-assigned pick event ID.</param>
/// <param name="PickedAt">Timestamp of the pick event.</param>
/// <param name="EmployeeId">ID of the picker who recorded this leaf.</param>
/// <param name="EmployeeName">Full name of the picker.</param>
/// <param name="BlockId">ID of the block where this leaf was picked.</param>
/// <param name="BlockName">Display name of the block. Null if the block is not found.</param>
/// <param name="ContractorId">ID of the contractor company.</param>
/// <param name="ContractorName">Name of the contractor company.</param>
/// <param name="StationName">Name of the station.</param>
/// <param name="UnitName">Name of the unit (e.g. "Admin", "Swap", "Row", "Bush").</param>
/// <param name="UnitDetail">
/// Detail name for unit types that have one (Admin, Swap, Row).
/// Null for unit types with no detail (Bush, BushPair).
/// </param>
/// <param name="KgsPicked">Actual weight in kilograms from the Bluetooth scale.</param>
/// <param name="OuterCount">Calculated units for the outer (larger) leaf variant.</param>
/// <param name="InnerCount">Calculated units for the inner (smaller) leaf variant.</param>
/// <param name="OuterName">Name of the outer leaf variant of the unit. Null if the unit is not found.</param>
/// <param name="InnerName">Name of the inner leaf variant of the unit. Null if the unit is not found.</param>
public record HistoryRecordDisplay(
    int RecordId,
    DateTime PickedAt,
    int EmployeeId,
    string EmployeeName,
    int BlockId,
    string? BlockName,
    int ContractorId,
    string ContractorName,
    string StationName,
    string? UnitName,
    string? UnitDetail,
    decimal KgsPicked,
    decimal OuterCount,
    decimal InnerCount,
    string? OuterName,
    string? InnerName)
{
    // -------------------------------------------------------------------------
    // Factory
    // -------------------------------------------------------------------------

    /// <summary>
    /// Builds display records from a list of picker performance records.
    /// Resolves block names from <paramref name="blocks"/> and outer/inner
    /// variant names from <paramref name="units"/>.
    /// </summary>
    public static IEnumerable<HistoryRecordDisplay> FromPerformance(
        IEnumerable<Yummy.Picking.PerfPicker> pickers,
        IEnumerable<BlockDisplayVM> blocks,
        IEnumerable<Yummy.Performance.ISessionStatsUnit> units) =>
        pickers.SelectMany(p => FromPerformance(p, blocks, units)).ToList();

    /// <summary>
    /// Builds display records for a single picker. Resolves block names from
    /// <paramref name="blocks"/> and outer/inner variant names from <paramref name="units"/>.
    /// </summary>
    public static IEnumerable<HistoryRecordDisplay> FromPerformance(
        Yummy.Picking.PerfPicker picker,
        IEnumerable<BlockDisplayVM> blocks,
        IEnumerable<Yummy.Performance.ISessionStatsUnit> units) =>
        picker.Events.Select(e => new HistoryRecordDisplay(
            RecordId: e.RecordId,
            PickedAt: e.RecordedAt,
            EmployeeId: picker.EmployeeId,
            EmployeeName: picker.EmployeeName,
            BlockId: e.BlockId,
            BlockName: blocks.FirstOrDefault(b => b.BlockId == e.BlockId)?.BlockName,
            ContractorId: picker.ContractorId,
            ContractorName: picker.EmployerName,
            StationName: e.StationName,
            UnitName: e.UnitName,
            UnitDetail: e.UnitDetail,
            KgsPicked: e.KgsPicked,
            OuterCount: e.OuterCount,
            InnerCount: e.InnerCount,
            OuterName: units.FirstOrDefault(u => u.UnitName == e.UnitName)?.OuterVariantName,
            InnerName: units.FirstOrDefault(u => u.UnitName == e.UnitName)?.InnerVariantName));
}
