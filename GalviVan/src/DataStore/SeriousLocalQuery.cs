/*
 * Answers time-range reads from the in-memory store when the range starts inside its keep window,
 * and from the data store otherwise. Every read first awaits initMemstore. That call fills an
 * uninitialized memory store with the data store's rows since the window start. The load happens
 * only once, and only if the memory store reports Initialized after LoadAll.
 */
namespace GalviVan.DataStore;

using System.Collections.Generic;
using Yummy.Types;

public class SeriousLocalQuery<T, PK> where T : class where PK : IEquatable<PK>
{
    protected readonly ISeriousDatastore<T> datastore;
    protected readonly ISeriousMemoryStore<T, PK> memstore;

    public SeriousLocalQuery(ISeriousDatastore<T> datastore, ISeriousMemoryStore<T, PK> memstore)
    {
        this.datastore = datastore ?? throw new ArgumentNullException(nameof(datastore));
        this.memstore = memstore ?? throw new ArgumentNullException(nameof(memstore));
    }

    public DateTime KeepMemoryWindowStart => memstore.WindowStart.DateTime;
    public DateTime KeepLocalWindowStart => DateTime.Now - datastore.KeepWindow;

    public virtual async Task<IEnumerable<T>> GetAllAsync()
    {
        await initMemstore();
        // This always reads the data store; the memory store is loaded only as a side effect.
        return await datastore.GetAllAsync();
    }

    public virtual async Task<IEnumerable<T>> GetSinceAsync(DateTimeOffset since, int? employeeId = null)
    {
        await initMemstore();
        // The comparison is strict, so a since exactly at WindowStart goes to the data store. If
        // the window starts ten days back and since is five days back, the memory store answers.
        if (memstore.WindowStart < since)
            return memstore.GetSince(since, employeeId);
        else
            return await datastore.GetSinceAsync(since, employeeId);
    }

    public virtual async Task<IEnumerable<T>> GetPeriodAsync(DateTimeOffset start, DateTimeOffset end, int? employeeId = null)
    {
        await initMemstore();
        // Only start decides the source; end is passed through unchanged.
        if (memstore.WindowStart < start)
            return memstore.GetPeriod(start, end, employeeId);
        else
            return await datastore.GetPeriodAsync(start, end, employeeId);
    }

    protected async Task initMemstore()
    {
        if (!memstore.Initialized)
        {
            var alltray = await datastore.GetSinceAsync(memstore.WindowStart);
            memstore.LoadAll(alltray);
        }
    }
}
