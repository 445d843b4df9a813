namespace Yummy.Agronomy;

/// <summary>
/// Fields of a season, their summaries, and the field rows as of a date.
/// </summary>
public interface IFieldQuery
{
    Task<IEnumerable<FieldRow>> GetFieldRowsAsync(DateTime asOfDate);
    Task<IEnumerable<Field>> GetFieldsAsync(YummySeason season);
    Task<ResultMessage<IEnumerable<FieldSummary>>> GetFieldSummariesAsync(YummySeason season);
}
