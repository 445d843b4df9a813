namespace Yummy.App;

/// <summary>
/// Records cached in blocks of time (by TimeSelector), found by key or index, kept for KeepPeriod.
/// </summary>
public interface ICacheDbTimeframe<T, PK> where T : class
{
}
