/*
 * Stores warnings grouped by a key the caller chooses, runs time queries across every group, and
 * marks warnings accepted. A warning is replaced rather than changed. Accepting builds a new
 * warning that copies each field and passes the current time in the constructor slot after
 * IsPackerWarning.
 */
namespace GalviVan.DataStore;

using System.Linq;
using Yummy.Performance;
using System.Threading.Tasks;

public class WarningMemoryStore<GPK> : SeriousGroupedMemoryStore<Warning, Guid, GPK>
{
    public WarningMemoryStore(Func<Warning, GPK> groupingKeySelector,
         Func<Warning, bool> dataFilter, TimeSpan keepWindow) :
        base(a => a.WarningId, groupingKeySelector, dataFilter, keepWindow)
    { }

    public override IEnumerable<Warning> GetPeriod(DateTimeOffset start, DateTimeOffset end, int? employeeId = null)
    {
        // Both ends of the range are included, and a null employeeId matches every warning. The
        // result is lazy, so the groups are read only when it is enumerated.
        return allGroupsOfThings.Values.SelectMany(a => a
                        .Where(b => b.IssuedAt >= start && b.IssuedAt <= end && (!employeeId.HasValue || employeeId == b.IssuedFor)));
    }

    public override IEnumerable<Warning> GetSince(DateTimeOffset since, int? employeeId = null)
    {
        // The end is taken as now at the time of the call, so warnings stamped later are left out.
        return GetPeriod(since,DateTimeOffset.Now, employeeId);
    }

    public async Task AcceptWarnings(Guid[] warningIds)
    {
        foreach(var warningId in warningIds)
        {
            // Unknown ids are skipped.
            var warning = Get(warningId);
            if(warning is not null)
            {
                var newWarning = new Warning(warning.WarningId, warning.StationName, warning.IssuedAt,
                    warning.IssuedBy, warning.IssuedFor, warning.Tray, warning.WarningType, warning.IsPackerWarning, DateTime.Now, warning.SystemCode);
                
                // Delete must come first because accepting can move the warning to another group and
                // AddOrUpdate replaces only within a group, so skipping it would leave two copies.
                Delete(warningId);
                AddOrUpdate(newWarning);
            }
        }
    }
}
