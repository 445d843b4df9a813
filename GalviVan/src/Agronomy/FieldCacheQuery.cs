using Yummy.Agronomy;
using Yummy.Logging;
using Yummy.Types;

namespace GalviVan.Agronomy;

/// <summary>
/// Caching layer for field query, can only be used if the data query 
/// has been initialised and is up to date
/// </summary>
public class FieldCacheQuery : IFieldQuery
{
    // FieldQuery
    private readonly IFieldQuery fieldQuery;

    // Caches (will never change once set as read only object)
    private Dictionary<YummySeason, IEnumerable<Field>> seasonFields;


    public FieldCacheQuery(IFieldQuery fieldQuery)
    {
        this.fieldQuery = fieldQuery;
        this.seasonFields = new Dictionary<YummySeason, IEnumerable<Field>>();
    }

    public Task<IEnumerable<FieldRow>> GetFieldRowsAsync(DateTime asOfDate)
    {
        return fieldQuery.GetFieldRowsAsync(asOfDate);
    }

    public async Task<IEnumerable<Field>> GetFieldsAsync(YummySeason season)
    {
        return ( await grabFieldsAsync(season)).ToArray();
    }

    public Task<ResultMessage<IEnumerable<FieldSummary>>> GetFieldSummariesAsync(YummySeason season)
    {
        return fieldQuery.GetFieldSummariesAsync(season);
    }

    private async Task<IEnumerable<Field>> grabFieldsAsync(YummySeason season)
    {
        if (!seasonFields.ContainsKey(season)) seasonFields[season] = await fieldQuery.GetFieldsAsync(season);
        return seasonFields[season];
    }

}
