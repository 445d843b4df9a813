using Microsoft.EntityFrameworkCore;
using Nito.AsyncEx;
using Yummy.Logging;
using Yummy.Types;

namespace GalviVan.DataStore;

/// <summary>
/// Datastore over one table of the client database, mapped by ClientDataStoreContext. Rows are
/// found by the table's primary key; time windows are worked out from timeSelector, so a store made
/// without one keeps every row. Each call opens its own context, one call at a time per store, and
/// a failed write is logged and reported as false.
/// </summary>
public class TableDatastore<T, PK> : IRegularDatastore<T, PK>
    where T : class
    where PK : IEquatable<PK>
{
    protected readonly string fullPath;
    protected readonly ILoggerFacade logger;
    protected readonly AsyncLock mutex = new();
    private readonly string syncEntryName;
    private readonly Func<T, DateTimeOffset>? timeSelector;
    private readonly Func<T, int?>? employeeSelector;

    public TableDatastore(string fullPath, ILoggerFacade logger, string syncEntryName, TimeSpan keepWindow = default,
        Func<T, DateTimeOffset>? timeSelector = null, Func<T, int?>? employeeSelector = null)
    {
        this.fullPath = fullPath;
        this.logger = logger;
        this.syncEntryName = syncEntryName;
        this.timeSelector = timeSelector;
        this.employeeSelector = employeeSelector;
        KeepWindow = keepWindow;
    }

    public TimeSpan KeepWindow { get; }

    public async Task<IEnumerable<T>> GetAllAsync()
    {
        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            return await db.Set<T>().AsNoTracking().ToListAsync();
        }
    }

    /// <summary>
    /// Runs the change and saves it in one go, under the store's lock.
    /// </summary>
    protected async Task<bool> WriteAsync(Func<ClientDataStoreContext, Task> change)
    {
        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            try
            {
                await change(db);
                await db.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return false;
            }
        }
    }

    /// <summary>
    /// The tracked row with the same primary key as thing, or null.
    /// </summary>
    protected static ValueTask<T?> FindAsync(ClientDataStoreContext db, T thing)
    {
        var key = db.Model.FindEntityType(typeof(T))!.FindPrimaryKey()!;
        return db.Set<T>().FindAsync(key.Properties.Select(a => a.PropertyInfo!.GetValue(thing)).ToArray());
    }

    public Task<bool> InsertManyAsync(IEnumerable<T> things)
        => WriteAsync(db => db.Set<T>().AddRangeAsync(things));

    public Task<bool> ClearAsync() => WriteAsync(db => db.Set<T>().ExecuteDeleteAsync());

    /// <summary>
    /// A thing not stored changes nothing and still gives true.
    /// </summary>
    public Task<bool> RemoveAsync(T thing) => WriteAsync(async db =>
    {
        var existing = await FindAsync(db, thing);
        if (existing is not null)
            db.Remove(existing);
    });

    /// <summary>
    /// Overwrites the stored row with the same key; a thing not stored is not added.
    /// </summary>
    public Task<bool> UpdateAsync(T thing) => WriteAsync(async db =>
    {
        var existing = await FindAsync(db, thing);
        if (existing is not null)
            db.Entry(existing).CurrentValues.SetValues(thing);
    });

    /// <summary>
    /// Updates the things already stored and adds the rest, all or nothing.
    /// </summary>
    public Task<bool> MergeAsync(IEnumerable<T> things) => WriteAsync(async db =>
    {
        foreach (var thing in things)
        {
            var existing = await FindAsync(db, thing);
            if (existing is null)
                db.Add(thing);
            else
                db.Entry(existing).CurrentValues.SetValues(thing);
        }
    });

    public Task<bool> DeleteAsync(IEnumerable<PK> deletePKs) => WriteAsync(async db =>
    {
        foreach (var key in deletePKs)
        {
            var existing = await db.Set<T>().FindAsync(key);
            if (existing is not null)
                db.Remove(existing);
        }
    });

    /// <summary>
    /// Things from since on; with an employee id, only that employee's.
    /// </summary>
    protected virtual IEnumerable<T> Since(IEnumerable<T> all, DateTimeOffset since, int? employeeId)
        => timeSelector is null ? all : all.Where(a => timeSelector(a) >= since && isFor(a, employeeId));

    /// <summary>
    /// Things from start up to, not including, end.
    /// </summary>
    protected virtual IEnumerable<T> Period(IEnumerable<T> all, DateTimeOffset start, DateTimeOffset end, int? employeeId)
        => timeSelector is null ? all : all.Where(a => timeSelector(a) >= start && timeSelector(a) < end && isFor(a, employeeId));

    private bool isFor(T thing, int? employeeId)
        => employeeId is null || employeeSelector is null || employeeSelector(thing) == employeeId;

    public async Task<IEnumerable<T>> GetSinceAsync(DateTimeOffset since, int? employeeId = null)
        => Since(await GetAllAsync(), since, employeeId).ToList();

    public async Task<IEnumerable<T>> GetPeriodAsync(DateTimeOffset start, DateTimeOffset end, int? employeeId = null)
        => Period(await GetAllAsync(), start, end, employeeId).ToList();

    /// <summary>
    /// Deletes what falls before the keep window; a store without times keeps everything.
    /// </summary>
    public Task<bool> ClearOldAsync() => WriteAsync(async db =>
    {
        if (timeSelector is null)
            return;
        var all = await db.Set<T>().ToListAsync();
        var keep = new HashSet<T>(Since(all, DateTimeOffset.Now - KeepWindow, null), ReferenceEqualityComparer.Instance);
        db.RemoveRange(all.Where(a => !keep.Contains(a)));
    });

    /// <summary>
    /// The time of the earliest thing held, or null when there is none.
    /// </summary>
    public async Task<DateTime?> GetBeginning()
    {
        var all = await GetAllAsync();
        if (timeSelector is null || !all.Any())
            return null;
        return all.Min(timeSelector).DateTime;
    }

    public async Task<DateTimeOffset?> GetSyncTimeAsync()
    {
        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            var syncInfo = await DbSyncHelper.GetSyncTimeAsync(db, syncEntryName);
            return syncInfo.Success ? syncInfo.Result : null;
        }
    }

    public async Task SetSyncTimeAsync(DateTimeOffset time)
    {
        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            await DbSyncHelper.SetSyncTimeAsync(db, time, syncEntryName);
        }
    }

    public async Task<ResultMessage> ClearSyncInfo()
    {
        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            return await DbSyncHelper.ClearSyncInfo(db, syncEntryName);
        }
    }

    public async Task<long?> GetSyncVersionAsync()
    {
        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            var result = await DbSyncHelper.GetSyncVersionAsync(db, syncEntryName);
            return result.Success ? result.Result : null;
        }
    }

    public async Task SetSyncVersionAsync(DateTimeOffset time, long version)
    {
        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            await DbSyncHelper.SetSyncVersionAsync(db, time, version, syncEntryName);
        }
    }
}
