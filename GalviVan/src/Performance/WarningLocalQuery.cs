using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalviVan;
using Yummy.Performance;
using Yummy.Picking;
using Yummy.Types;
using GalviVan.DataStore;
using System.Collections.Immutable;

namespace GalviVan.Performance;

/// <summary>
/// Local warning query. Incoming events update the disk store first and the memory store second.
/// </summary>
public class WarningLocalQuery : SeriousLocalQuery<Warning, Guid>, 
    IAsyncMessageConsumer<WarningsIssuedEvent>, IAsyncMessageConsumer<WarningsAcceptedEvent>, 
    IAsyncMessageConsumer<PickRecordAddedEvent>, IPendingWarningQuery
{
    private WarningDatastore fullDatastore;
    private WarningMemoryStore<bool> fullMemoryStore;

    public WarningLocalQuery(WarningDatastore datastore, WarningMemoryStore<bool>? memstore = null)
        : base(datastore, memstore)
    {
        fullDatastore = datastore;
        // Kept as the full types because acceptance and the pending-warning lookups need members
        // that the base class fields do not expose.
        fullMemoryStore = memstore;
    }

    public async Task ConsumeAsync(IEnvelope<WarningsIssuedEvent> message)
    {
        await datastore.MergeAsync(message.TBody.Warnings);
        memstore.Merge(message.TBody.Warnings);
    }

    public async Task ConsumeAsync(IEnvelope<WarningsAcceptedEvent> message)
    {
        // The disk store is updated before the memory store, so a failure here leaves the memory
        // store unchanged.
        await fullDatastore.AcceptWarnings(message.TBody.WarningIds);
        await fullMemoryStore.AcceptWarnings(message.TBody.WarningIds);
    }

    public async Task ConsumeAsync(IEnvelope<PickRecordAddedEvent> message)
    {
        var ev = message.TBody;
        // Each pick container produces one warning per warning entry, stamped with the pick time
        // and a new Guid. Because the Guid is new each time, a repeated event adds duplicate
        // warnings.
        var warnings = ev.Containers.SelectMany(a => a.Warnings.Select(b => new Warning(
                                    Guid.NewGuid(),
                                    ev.StationName,
                                    ev.PickedAt.DateTime,
                                    null,
                                    a.EmployeeId,
                                    null,
                                    b,
                                    false,
                                    acceptedAt: null,
                                    systemCode: "PICKING")))
                                    .ToList();
        // Nothing is written when the pick raised no warnings.
        if (warnings.Any())
        {
            await datastore.MergeAsync(warnings);
            memstore.Merge(warnings);
        }
    }

    /// <summary>
    /// We special case the Pending Warnings method. We cant just get all warnings and filter them. 
    /// We store the unaccepted warnings specifically so they arent dumped from the cache.
    /// </summary>
    /// <param name="day"></param>
    /// <returns></returns>
    public async Task<IEnumerable<Warning>> GetPendingWarningsAsync(DateTime day)
    {
        // The memory store is loaded before its WindowStart is read.
        await initMemstore();
        // Memory is used only when its window starts strictly before the day. Otherwise older
        // warnings may have dropped out of memory, so the disk is read.
        if (memstore.WindowStart < day.Date)
            return memstore.GetSince(day.Date).Where(a => a.IssuedFor.HasValue && !a.AcceptedAt.HasValue);

        return await fullDatastore.GetPendingWarningsAsync(day);
    }

    /// <summary>
    /// We special case the Pending Warnings method. We cant just get all warnings and filter them. 
    /// We store the unaccepted warnings specifically so they arent dumped from the cache.
    /// </summary>
    /// <param name="week"></param>
    /// <returns></returns>
    public async Task<IEnumerable<Warning>> GetPendingWarningsAsync(YummyWeek week)
    {
        await initMemstore();
        // The same window rule applies, using the date on which the week starts.
        if (memstore.WindowStart < week.StartDate.Date)
            return memstore.GetSince(week.StartDate.Date).Where(a => a.IssuedFor.HasValue && !a.AcceptedAt.HasValue);

        return await fullDatastore.GetPendingWarningsAsync(week);
    }

    /// <summary>
    /// We special case the Pending Warnings method. We cant just get all warnings and filter them. 
    /// We store the unaccepted warnings specifically so they arent dumped from the cache.
    /// </summary>
    /// <remarks>
    /// This method forces the query to use the memory store, because we want all pending objects which 
    /// will almost certainly be stored only in the cache.
    /// </remarks>
    /// <returns></returns>
    public async Task<IEnumerable<Warning>> GetPendingWarningsAsync()
    {
        await initMemstore();
        // Only warnings that have an IssuedFor value and no AcceptedAt value count as pending.
        return memstore.GetAll().Where(a => a.IssuedFor.HasValue && !a.AcceptedAt.HasValue);
    }
}
