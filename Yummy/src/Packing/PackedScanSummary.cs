/*
 * Collapses individual tray scans into display rows. Each row covers one distinct combination of
 * packed time, punnet type and station, counts the trays in that group, and rows are ordered
 * newest first. One overload takes view models that already carry punnet names; the other takes
 * raw trays plus a punnet type list used to look up descriptions.
 */
namespace Yummy.Packing;

/// <summary>
/// Represents a summarized version of packed scans for display purposes.
/// </summary>
public class PackedScanSummary
{
    public PackedScanSummary(DateTime packedAt, string punnetType, string stationName, int trayCount)
    {
        PackedAt = packedAt;
        PunnetType = punnetType;
        StationName = stationName;
        TrayCount = trayCount;
    }

    public DateTime PackedAt { get; private set; }
    public string PunnetType { get; private set; }
    public string StationName { get; private set; }
    public int TrayCount { get; private set; }


    /// <summary>
    /// Groups on the exact PackedAt value, so trays share a row only when their timestamps match to
    /// the tick. For example, three trays with the same time, punnet type and station give one row
    /// with TrayCount 3.
    /// </summary>
    public static IEnumerable<PackedScanSummary> Summarise( IEnumerable<Yummy.Packing.PackedTrayVM> scans)
        => scans.GroupBy(s => new { s.PackedAt, s.PunnetType, s.StationName })
            .Select(g => new PackedScanSummary(g.First().PackedAt, g.First().PunnetType, g.First().StationName, g.Count()))
            .OrderByDescending(a=>a.PackedAt).ToArray();
    /// <summary>
    /// A PunnetTypeId with no match in punnetTypes yields a null PunnetType. The trailing ! only
    /// silences the nullable warning. The punnet list is searched once per group.
    /// </summary>
    public static IEnumerable<PackedScanSummary> Summarise(IEnumerable<Yummy.Packing.PackedTray> scans, IEnumerable<Yummy.List.PunnetType> punnetTypes)
        => scans.GroupBy(s => new { s.PackedAt, s.PunnetTypeId, s.StationName })
            .Select(g => new PackedScanSummary(g.Key.PackedAt, punnetTypes.FirstOrDefault(a=>a.PunnetTypeId==g.Key.PunnetTypeId)?.Description!, g.First().StationName, g.Count()))
            .OrderByDescending(a=>a.PackedAt).ToArray();
}
