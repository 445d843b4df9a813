/*
 * Turns packer performance data into one display row per recorded event. Each row copies the
 * packer's identity onto the event and looks up an inner variant name by unit name. The collection
 * overload runs each packer through the single-packer overload.
 */
using Yummy.Performance;

namespace Yummy.Packing;

/// <summary>
/// Represents a punnet packing event for display,
/// including performance-derived fields (station, inner, status, etc.)
/// </summary>
public record PackPunnetHistoryDisplay(
    int RecordId,
    DateTime PackedAt,
    int EmployeeId,
    string EmployeeName,
    int ContractorId,
    string ContractorName,
    string StationName,
    string UnitName,
    string UnitDetail,
    decimal KgsPacked,
    decimal InnerCount,
    string InnerName,
    string IssueType)
{
    public static IEnumerable<PackPunnetHistoryDisplay> FromPerformance(
        IEnumerable<PerfPacker> pickers,
        IEnumerable<ISessionStatsUnit> units)
    {
        // ToList builds the whole result at once, while each per-packer sequence is lazy.
        return pickers.SelectMany(p => FromPerformance(p, units)).ToList();
    }
    
    public static IEnumerable<PackPunnetHistoryDisplay> FromPerformance(
        PerfPacker picker, IEnumerable<ISessionStatsUnit> units)
    {
        // IssueType checks IsIssue, then IsOpen, then IsClose, so flags set together resolve to
        // the first match; no flag set gives "issue". InnerName takes the first unit whose
        // UnitName matches exactly, or null if none does.
        return picker.Events.Select(e => new PackPunnetHistoryDisplay(
            RecordId: e.RecordId,
            PackedAt: e.RecordedAt,
            EmployeeId: picker.EmployeeId,
            EmployeeName: picker.EmployeeName,
            ContractorId: picker.ContractorId,
            ContractorName: picker.EmployerName,
            StationName: e.StationName,
            UnitName: e.UnitName,
            UnitDetail: e.UnitDetail,
            KgsPacked: e.KgsPacked,
            InnerCount: e.InnerCount,
            InnerName: units.FirstOrDefault(u => u.UnitName == e.UnitName)?.InnerVariantName,
            IssueType: e.IsIssue ? "issue" : (e.IsOpen ? "open" : (e.IsClose ? "close" : "issue"))));
    }
}
