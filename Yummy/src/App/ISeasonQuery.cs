namespace Yummy.App;

/// <summary>
/// Records of one kind for a season or a date range.
/// </summary>
public interface ISeasonQuery<T>
{
    Task<IEnumerable<T>> GetSeasonAsync(YummySeason season);
    Task<IEnumerable<T>> GetDateRangeAsync(DateTime startDate, DateTime endDate);
}
