/*
 * Flat count rows, one per employee and punnet type, which ToStats folds into one PackerStats per
 * employee.
 */
namespace Yummy.Packing.PunnetScanning;

public class PackerStatsDto
{
    public int EmployeeId { get; private set; }
    public int PunnetTypeId { get; private set; }
    public int Count { get; private set; }

    /// <summary>
    /// GroupBy keeps employees in first-seen order, and each group's PunnetCounts is a deferred
    /// Select with one PunnetCount per row, so repeated punnet types within a group are not merged.
    /// </summary>
    public static PackerStats[] ToStats(IEnumerable<PackerStatsDto> dtos) =>
        [.. dtos.GroupBy(d => d.EmployeeId)
            .Select(g =>
                new PackerStats(g.Key, g.Select(c => new PunnetCount(c.PunnetTypeId, c.Count))))];
}
