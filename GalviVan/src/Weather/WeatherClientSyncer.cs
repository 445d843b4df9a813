/*
 * Fetches weather change-tracking data from a web API under "weather/..." routes and returns each
 * response as a ResultMessage. The two pull methods update CurrentVersion from the first returned
 * record, so callers can pass it to the next PullChangesAsync call. Each API call catches any
 * exception and returns a failed ResultMessage instead of throwing.
 */
using Yummy.Sync;
using Yummy.Weather;
using Yummy.Types;

namespace GalviVan.Weather;

public class WeatherClientSyncer : IProperSyncer<WeatherRecord>
{
    private const string path = "weather";
    
    private readonly YummyWebApiClient webapi;

    public WeatherClientSyncer(YummyWebApiClient api)
    {
        webapi = api;
    }

    /// <summary>
    /// Starts at 0 and changes only after a successful, non-empty pull. A failed or empty pull
    /// keeps the previous value.
    /// </summary>
    public long CurrentVersion { get; private set; } = 0;
    
    public async Task<ResultMessage<IEnumerable<ChangeTrackingRecord<WeatherRecord>?>>> PullChangesAsync(long version)
    {
        try
        {
            // The version becomes a path segment, so version 42 requests "weather/pullchanges/42".
            var result = await webapi.GetAsync<ResultMessage<IEnumerable<ChangeTrackingRecord<WeatherRecord>?>>>($"{path}/pullchanges/{version}");
            if (result.Success && result.Result != null && result.Result.Count() > 0)
            {
                // Takes the version from the first record only and uses it for the whole batch.
                // First()! assumes that record is not null.
                CurrentVersion = result.Result.First()!.CurrentVersion;  
            }
            return result;    
        }
        catch (Exception _)
        {
            return ResultMessage<IEnumerable<ChangeTrackingRecord<WeatherRecord>?>>.Fail("Storage can't be accessed, connection issues");
        }
    }

    public async Task<ResultMessage<IEnumerable<ChangeTrackingRecord<WeatherRecord>?>>> PullAllAsync()
    {
        try
        {
            var result = await webapi.GetAsync<ResultMessage<IEnumerable<ChangeTrackingRecord<WeatherRecord>?>>>($"{path}/pullall");
            if (result.Success && result.Result != null && result.Result.Count() > 0)
            {
                // Follows the same rule as PullChangesAsync, so a full pull also sets the version
                // the next incremental pull starts from.
                CurrentVersion = result.Result.First()!.CurrentVersion;  
            }
            return result;
        }
        catch (Exception _)
        {
            return ResultMessage<IEnumerable<ChangeTrackingRecord<WeatherRecord>?>>.Fail("Storage can't be accessed, connection issues");
        }
    }

    public async Task<ResultMessage<TimeSpan>> GetRetentionTimeAsync()
    {
        try
        {
            return await webapi.GetAsync<ResultMessage<TimeSpan>>($"{path}/retentiontime");
        }
        catch (Exception _)
        {
            return ResultMessage<TimeSpan>.Fail("Retention time couldn't be acquired");
        }
    }

    public async Task<ResultMessage<long>> GetMinimumValidVersion()
    {
        try
        {
            return await webapi.GetAsync<ResultMessage<long>>($"{path}/minvalidversion");
        }
        catch (Exception _)
        {
            return ResultMessage<long>.Fail("Minimum valid version couldn't be acquired");
        }
    }

    public async Task<ResultMessage<ChangeTrackingStatus>> GetChangeTrackingStatus()
    {
        try
        {
            return await webapi.GetAsync<ResultMessage<ChangeTrackingStatus>>($"{path}/trackingstatus");
        }
        catch (Exception ex)
        {
            // Unlike the other methods, this one returns the exception's own message instead of a
            // fixed text.
            return ResultMessage<ChangeTrackingStatus>.Fail(ex.Message);
        }
    }
}
