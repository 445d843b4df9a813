/*
 * Keeps pallets as PalletProto entries in a file cache indexed by packing time and pallet Guid,
 * converting to and from Pallet on every read and write. Range reads, merges and pruning go
 * through that cache, while the last sync time lives in a separate SQLite database reached through
 * DbSyncHelper. GetSyncVersionAsync derives a version from that stored time rather than keeping
 * its own.
 */
using Nito.AsyncEx;

using Yummy.App;
using Yummy.Logging;
using Yummy.Packing;
using Yummy.Serialisation;
using Yummy.Types;

namespace GalviVan.DataStore;

public class PalletDataStore(string sqlitePath, string cacheFolder, ILoggerFacade logger, TimeSpan keepWindow) : IRegularDatastore<Pallet, Guid>, IMergeableDatastore<Pallet>
{
    private readonly string fullPath = sqlitePath;
    private readonly string cacheFolder = cacheFolder;
    private readonly ILoggerFacade logger = logger;
    /// <summary>
    /// Entries are keyed by PalletGuid and placed in time by the offset-free clock time of
    /// PackedAt, which is what the period queries compare against.
    /// </summary>
    private readonly CacheDbTimeframe<PalletProto, Guid> cache = new CacheDbTimeframe<PalletProto, Guid>(
        new FileCacheStore(cacheFolder, new ProtobufSerializer()),
            a => a.PackedAt.DateTime, 
            a => a.PalletGuid);

    /// <summary>
    /// Failures in the cache delete are logged and reported as false rather than thrown.
    /// </summary>
    public async Task<bool> RemoveAsync(Guid palletGuid)
    {
        try
        {
            await cache.DeleteAsync([palletGuid]);
        }
        catch (Exception e)
        {
            logger.Error(e);
            return false;
        }
        return true;
    }

    public async Task<Pallet?> Get(Guid palletId)
    {
        var proto = await cache.GetAsync(palletId);

        // An unknown Guid yields null instead of an exception.
        if (proto == null)
            return null;

        return PalletProto.ToPallet(proto);
    }

    public async Task<bool> UpdateAsync(Pallet thing)
    {
        await cache.AddOrUpdateAsync(PalletProto.FromPallet(thing));
        return true;
    }

    public async Task<IEnumerable<Pallet>> GetAllAsync()
    {
        var beginning = await cache.GetBeginning();

        // With no recorded beginning, the lower bound falls back to 100 years before today, so
        // every stored entry is still returned.
        return await GetSinceAsync(beginning ?? DateTime.Today.AddYears(-100));
    }
     
    /// <summary>
    /// Inserting goes through merge, so pallets already present are merged with the new ones.
    /// </summary>
    public Task<bool> InsertManyAsync(IEnumerable<Pallet> things) => MergeAsync(things);
    
    public async Task<bool> ClearAsync()
    {
        await cache.ClearAllAsync();
        return true;
    }

    public async Task<bool> RemoveAsync(Pallet thing)
    {
        try
        {
            var proto = PalletProto.FromPallet(thing);
            await cache.DeleteAsync(proto);
        }
        catch (Exception e)
        {
            logger.Error(e);
            return false;
        }
        return true;
    }

    public async Task<bool> DeleteAsync(IEnumerable<Guid> deletePKs)
    {
        await cache.DeleteAsync(deletePKs);
        return true;
    }

    /// <summary>
    /// Unlike the Remove overloads, exceptions from the cache propagate to the caller here.
    /// </summary>
    public async Task<bool> MergeAsync(IEnumerable<Pallet> things)
    {
        await cache.MergeAsync(things.Select(a => PalletProto.FromPallet(a)));

        return true;
    }

    public async Task<IEnumerable<Pallet>> GetSinceAsync(DateTimeOffset since, int? employeeId = null)
    {
        // The range runs from the given moment up to the local time at the call, using the clock
        // time of since without its offset.
        var packingProtos = await cache.GetPeriodAsync(since.DateTime, DateTime.Now);
        return packingProtos.Select(a => PalletProto.ToPallet(a)).ToArray();
    }

    public async Task<IEnumerable<Pallet>> GetPeriodAsync(DateTimeOffset start, DateTimeOffset end, int? employeeId = null)
    {
        var packingProtos = await cache.GetPeriodAsync(start.DateTime, end.DateTime);
        return packingProtos.Select(a => PalletProto.ToPallet(a)).ToArray();
    }

    public async Task<bool> ClearOldAsync()
    {
        // With a KeepWindow of seven days, the cutoff is the moment seven days before now, and the
        // cache prunes entries older than it.
        var window = DateTime.Now - KeepWindow;
        await cache.ClearOldAsync(window);
        return true;
    }

    public Task<DateTime?> GetBeginning() =>
      cache.GetBeginning();

    public TimeSpan KeepWindow { get; private set; } = keepWindow;

    //==============================================================

    private const string syncEntryName = "pallet";
    /// <summary>
    /// Static, so sync reads and writes from every instance in the process are serialised, and each
    /// call opens and disposes its own database context inside the lock.
    /// </summary>
    private static readonly Nito.AsyncEx.AsyncLock mutex = new();

    public async Task<DateTimeOffset?> GetSyncTimeAsync()
    {
        using (await mutex.LockAsync())
        {
            using var db = new ClientDataStoreContext(fullPath);
            var result = await DbSyncHelper.GetSyncTimeAsync(db, syncEntryName);

            // An unsuccessful lookup, such as a missing entry, is reported as null.
            return !result.Success ? null : result.Result;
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
        var time = await GetSyncTimeAsync();

        // The version is the tick count of the stored time's clock value, or null when no sync
        // time exists.
        return time == null ? null : (long?)time.Value.DateTime.Ticks;
    }

    /// <summary>
    /// Only the time is stored, so later versions come back from GetSyncVersionAsync as that time's
    /// ticks.
    /// </summary>
    public Task SetSyncVersionAsync(DateTimeOffset time, long version) => SetSyncTimeAsync(time);
}
