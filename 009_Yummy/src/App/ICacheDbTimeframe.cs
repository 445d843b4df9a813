namespace Yummy.App;

/// <summary>
/// Records cached in blocks of time (by TimeSelector), found by key or index, kept for KeepPeriod.
/// </summary>
public interface ICacheDbTimeframe<T, PK> where T : class
{
    Func<T, DateTime> TimeSelector { get; }
    TimeSpan? KeepPeriod { get; }
    Task<T> GetAsync(PK id);
    Task<T> FindAsync(string indexkey);
    Task<IEnumerable<T>> GetPeriodAsync(DateTime start, DateTime end);
    Task MergeAsync(IEnumerable<T> records);
    Task AddOrUpdateAsync(T record);
    Task DeleteAsync(T record);
    Task DeleteAsync(IEnumerable<T> records);
    Task DeleteAsync(IEnumerable<PK> pks);
    Task DeleteFromIndexAsync(IEnumerable<string> indexKeys);
    Task ClearAllAsync();
    Task ClearOldAsync(DateTime olderThan);
    Task<DateTime?> GetBeginning();
    Task<(bool valid, IEnumerable<(DateTime start, DateTime end)> missingDays)> PerformIntegrityCheck();
}
