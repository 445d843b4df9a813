/*
 * Stores sales in a date-windowed file cache of protobuf-serialised SaleProto records, converting
 * to and from Sale at each public method. Reads, merges and deletes go straight to the cache
 * without the lock. The sync time alone is kept in the SQLite database through DbSyncHelper under
 * a static lock. That lock is shared by every SaleDataStore instance.
 */
using Microsoft.EntityFrameworkCore;
using Nito.AsyncEx;
using Yummy.App;
using GalviVan.DataStore;
using Yummy.List;
using Yummy.Logging;
using Yummy.Sales;
using Yummy.Types;

namespace GalviVan.DataStore;

public class SaleDataStore : IRegularDatastore<Sale, int>
{
    public SaleDataStore( string sqlitePath, string cacheFolder, ILoggerFacade logger, TimeSpan keepWindow )
    {
        fullPath = sqlitePath;
        this.cacheFolder = cacheFolder;
        this.logger = logger;
        KeepWindow = keepWindow;

        // The selectors give the cache each record's sale date, its int key (GrowerSaleId) and a
        // string key (SaleGuid); the string form matches what Get(Guid) passes to FindAsync.
        cache = new(
            new FileCacheStore(cacheFolder, new Yummy.Serialisation.ProtobufSerializer() ),
            si => si.SaleDate,
            si => si.GrowerSaleId,
            null,
            "",
            si => si.SaleGuid.ToString()
            );
    }
    private readonly CacheDbTimeframe<SaleProto, int> cache;

    public async Task<Sale?> Get(int saleId)
    {
        var proto = await cache.GetAsync(saleId);
        if (proto == null)
            return null;
        return SaleProto.ToSale(proto);
    }

    public async Task<Sale?> Get(Guid saleGuid)
    {
        // The lookup goes by the guid's string form, not by the int key.
        var proto = await cache.FindAsync(saleGuid.ToString());
        if (proto == null)
            return null;
        return SaleProto.ToSale(proto);
    }

    public async Task<bool> UpdateAsync(Sale thing)
    {
        await cache.AddOrUpdateAsync(SaleProto.FromSale(thing));
        return true;
    }

    public async Task<IEnumerable<Sale>> GetAllAsync()
    { 
        var from = await cache.GetBeginning();
        // With an empty cache there is no beginning, so the start falls back to a hundred years
        // before today, which takes in every dated record.
        return await GetSinceAsync(from.HasValue ? from.Value : DateTime.Today.AddYears(-100));
    }

    /// <summary>
    /// Inserting is a merge, so sales that are already cached are merged rather than added twice.
    /// </summary>
    public Task<bool> InsertManyAsync(IEnumerable<Sale> things)
    {
        return MergeAsync(things);
    }

    public async Task<bool> ClearAsync()
    {
        await cache.ClearAllAsync();
        return true;
    }

    public async Task<bool> RemoveAsync(Sale thing)
    {
        try
        {
            var proto = SaleProto.FromSale(thing);
            // Conversion errors and cache errors are both logged and reported as false.
            await cache.DeleteAsync(proto);
        }
        catch (Exception e)
        {
            logger.Error(e);
            return false;
        }
        return true;
    }

    public async Task<bool> DeleteAsync(IEnumerable<int> deletePKs)
    { 
        await cache.DeleteAsync(deletePKs);
        return true;
    }
    
    public async Task<bool> MergeAsync(IEnumerable<Sale> things)
    {
        await cache.MergeAsync(things.Select(a => SaleProto.FromSale(a)));
        return true;
    }

    public async Task<IEnumerable<Sale>> GetSinceAsync(DateTimeOffset since, int? employeeId = null)
    {
        // The window ends at the current local time, and since.DateTime drops the offset, so the
        // start is taken as given clock time.
        return (await cache.GetPeriodAsync(since.DateTime, DateTime.Now)).Select(a => SaleProto.ToSale(a)).ToArray();
    }


    public async Task<IEnumerable<Sale>> GetPeriodAsync(DateTimeOffset start, DateTimeOffset end, int? employeeId = null)
    {
        return (await cache.GetPeriodAsync(start.DateTime, end.DateTime)).Select(a => SaleProto.ToSale(a)).ToArray();
    }

    public async Task<bool> ClearOldAsync()
    {
        // For example, with a 30-day window, a call at noon on the 31st removes sales dated before
        // noon on the 1st.
        var cutoff = DateTime.Now - KeepWindow;
        await cache.ClearOldAsync(cutoff);
        return true;
    }

    public Task<DateTime?> GetBeginning()
    { 
        return cache.GetBeginning();
    }

    public TimeSpan KeepWindow { get; private set; }
    #region Sync Info
    public async Task<DateTimeOffset?> GetSyncTimeAsync()
    {
        // The static lock covers only this sync-info access, not the cache calls above.
        using (await mutex.LockAsync())
        using (var db = new ClientDataStoreContext(fullPath))
        {
            var result = await DbSyncHelper.GetSyncTimeAsync(db, syncEntryName);
            if (!result.Success)
                return default(DateTimeOffset?);
            return result.Result;
        }
    }

    public async Task SetSyncTimeAsync(DateTimeOffset time)
    {
        using (await mutex.LockAsync())
        using (var db = new ClientDataStoreContext(fullPath))
            await DbSyncHelper.SetSyncTimeAsync(db, time, syncEntryName);
    }

    public async Task<ResultMessage> ClearSyncInfo()
    {
        using (await mutex.LockAsync())
        using (var db = new ClientDataStoreContext(fullPath))
            return await DbSyncHelper.ClearSyncInfo(db, syncEntryName);
    }

    /// <summary>
    /// The version is derived from the stored sync time as the tick count of its DateTime part, so
    /// it is null whenever no sync time is stored.
    /// </summary>
    public async Task<long?> GetSyncVersionAsync()
    {
        var t = await GetSyncTimeAsync();
        if (!t.HasValue)
            return null;
        return t.Value.DateTime.Ticks;
    }

    /// <summary>
    /// Only the time is stored; GetSyncVersionAsync later rebuilds a version from it.
    /// </summary>
    public Task SetSyncVersionAsync(DateTimeOffset time, long version)
    {
        return SetSyncTimeAsync(time);
    }
    #endregion

    /// <summary>
    /// Being static, this one lock orders sync-info access across all instances, whichever database
    /// path they use.
    /// </summary>
    private static AsyncLock mutex = new AsyncLock();
    private readonly string fullPath;
    private readonly string cacheFolder;
    private readonly ILoggerFacade logger;
    private const string syncEntryName = "sale";
}
