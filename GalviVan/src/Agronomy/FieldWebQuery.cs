/*
 * Fetches fields, field summaries and field rows from the web API under the "field" path, passing
 * 30 as the last argument of each request. The pull methods are explicit interface
 * implementations, so they are reached only through an IBasicSyncQuery reference. Field and
 * summary pulls use the season containing the current local time, worked out from the
 * organisation's start month, and request by that season's start year. Row pulls ask for today's
 * date.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Agronomy;
using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Agronomy;

public class FieldWebQuery :
    IBasicSyncQuery<FieldSummary>,
    IBasicSyncQuery<Field>,
    IBasicSyncQuery<FieldRow>,
    IFieldQuery
{
    private const string path = "field";
    private readonly int orgStartMonth;
    private readonly YummyWebApiClient webapi;

    public FieldWebQuery(YummyWebApiClient api, int orgStartMonth)
    {
        this.webapi = api;
        this.orgStartMonth = orgStartMonth;
    }

    public async Task<IEnumerable<FieldRow>> GetFieldRowsAsync(DateTime asOfDate)
    {
        var rm = await this.webapi.GetExpectResultMessageAsync<IEnumerable<FieldRow>>(
            $"{path}/rows/{asOfDate.ToString("yyyy-MM-dd")}", SerializationMethod.JSON, 30);

        // When the result message has no value, this returns an empty array so callers can
        // enumerate without a null check.
        return(rm.HasValue ? rm.Result : Array.Empty<FieldRow>());
    }


    public async Task<IEnumerable<Field>> GetFieldsAsync(YummySeason season)
    {
        return await webapi.GetAsync<IEnumerable<Yummy.Agronomy.Field>>($"{path}/{season.SeasonStartDate.Year}", 30);
    }

    public async Task<ResultMessage<IEnumerable<FieldSummary>>> GetFieldSummariesAsync(YummySeason season)
    {
        return await webapi.GetExpectResultMessageAsync<IEnumerable<FieldSummary>>($"{path}/summary/{season.SeasonStartDate.Year}", SerializationMethod.JSON, 30);
    }

    async Task<ResultMessage<IEnumerable<FieldSummary>>> IBasicSyncQuery<FieldSummary>.PullAllAsync()
    {
        return await GetFieldSummariesAsync(YummySeason.FromDate(DateTime.Now, this.orgStartMonth));
    }

    async Task<ResultMessage<IEnumerable<Field>>> IBasicSyncQuery<Field>.PullAllAsync()
    {
        try
        {
            // GetFieldsAsync returns a bare collection, so any exception is caught and reported as
            // a failed result message carrying its text.
            return ResultMessage<IEnumerable<Field>>.Succeed(await GetFieldsAsync(YummySeason.FromDate(DateTime.Now, this.orgStartMonth)));
        }
        catch (Exception e)
        {
            return ResultMessage<IEnumerable<Field>>.Fail(e.Message);
        }
    }

    async Task<ResultMessage<IEnumerable<FieldRow>>> IBasicSyncQuery<FieldRow>.PullAllAsync()
    {
        // Returns the result message as is, unlike GetFieldRowsAsync, which swaps a missing value
        // for an empty array.
        return await this.webapi.GetExpectResultMessageAsync<IEnumerable<FieldRow>>(
            $"{path}/rows/{DateTime.Now.ToString("yyyy-MM-dd")}", SerializationMethod.JSON, 30);
    }
}
