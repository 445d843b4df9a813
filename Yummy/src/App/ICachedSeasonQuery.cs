namespace Yummy.App;

/// <summary>
/// A season query answered from a cache unless refresh asks for fresh records.
/// </summary>
public interface ICachedSeasonQuery<T>
{
    Task<IEnumerable<T>> GetDateRangeAsync(DateTime startDate, DateTime endDate, bool refresh);
}
