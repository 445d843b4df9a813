/*
 * Pulls items of T changed since a given time, within a window.
 */
namespace selvalia;

public interface ISyncQuery<T>
{
    Task<IEnumerable<T>> PullSince(DateTimeOffset since, DateTime windowStart);
}
