/*
 * Reads picking statistics and tray data from the web API under two base paths, pickstats and
 * picking, and also serves tray definitions to sync through an explicit interface method. No
 * method here catches exceptions, so network or parse failures reach the caller. Failed results
 * are handled per method: pick rates come back as null, and pay-bys, tray definitions and tray
 * history come back as empty lists. The plain GetAsync calls have no result check.
 */
using Yummy.Picking;
using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Picking;

public class PickingWebQuery : IPickingQuery,
    IBasicSyncQuery<TrayDefinition> {
    private const string pickingPath = "picking";
    private const string statsPath = "pickstats";

    private readonly YummyWebApiClient webapi;

    public PickingWebQuery(YummyWebApiClient api) {
        webapi = api;
    }

    public async Task<IEnumerable<PickerTime>> GetPickerTimesAsync(DateTime pickDate) {
        // Only the date part of pickDate goes into the path, so any time of day is dropped.
        return await webapi.GetAsync<IEnumerable<PickerTime>>($"{statsPath}/times/{pickDate:yyyy-MM-dd}", SerializationMethod.Json, 30);
    }

    public async Task<IEnumerable<PickingWeighInStats>> GetWeighInStatsAsync(DateTime pickDate) {
        return await webapi.GetAsync<IEnumerable<PickingWeighInStats>>($"{statsPath}/pickingweighinstats/{pickDate:yyyy-MM-dd}", SerializationMethod.Json, 30);
    }
    public async Task<IEnumerable<PickingWeighInStats>> GetWeighInStatsPeriodAsync(DateTime pickStartDate, DateTime pickEndDate) {
        return await webapi.GetAsync<IEnumerable<PickingWeighInStats>>($"{statsPath}/pickingweighinstats/{pickStartDate:yyyy-MM-dd}/{pickEndDate:yyyy-MM-dd}", SerializationMethod.Json, 30);
    }

    public async Task<IEnumerable<DailyPickRate>?> GetPickRateAsync(DateTime date, string divisionCode, int locationId) {
        // Returning null on failure lets callers tell a failed call from a successful call with no
        // rates, which comes back as an empty sequence.
        var res = await webapi.GetResultMessageAsync<IEnumerable<DailyPickRate>>($"{statsPath}/dailyrate/{date:yyyy-MM-dd}/{divisionCode}/{locationId}", timeoutSeconds: 30);
        if (res.Success) {
            return res.Result!;
        }
        return null;
    }
    public async Task<IEnumerable<DailyPickRate>?> GetPickRatesForPeriodAsync(DateTime start, DateTime end) {
        var res = await webapi.GetResultMessageAsync<IEnumerable<DailyPickRate>>($"{statsPath}/dailyrate/period/{start:yyyy-MM-dd}/{end:yyyy-MM-dd}", timeoutSeconds: 30);
        if (res.Success) {
            return res.Result!;
        }
        return null;
    }

    /// <summary>
    /// A failed call yields an empty list, which looks the same as a successful call with no
    /// pay-bys.
    /// </summary>
    public async Task<IEnumerable<(int, string, int, string)>> GetPayBysAsync() {
        var res = await webapi.GetResultMessageAsync<IEnumerable<(int, string, int, string)>>($"{statsPath}/payby", SerializationMethod.MessagePack, 30);
        if (res.Success) {
            return res.Result!;
        }
        return new List<(int, string, int, string)>();
    }

    public async Task<IEnumerable<TrayDefinition>> GetTrayDefinitions() {
        var res = await webapi.GetResultMessageAsync<IEnumerable<TrayDefinition>>($"{pickingPath}/traydefinitions", timeoutSeconds: 30);
        if (res.Success) {
            return res.Result!;
        }
        return new List<TrayDefinition>();
    }

    /// <summary>
    /// Hits the same endpoint as GetTrayDefinitions but returns the raw ResultMessage, so sync sees
    /// a failure rather than an empty list that could look like no definitions.
    /// </summary>
    async Task<ResultMessage<IEnumerable<TrayDefinition>>> IBasicSyncQuery<TrayDefinition>.PullAllAsync() {
        return await webapi.GetResultMessageAsync<IEnumerable<TrayDefinition>>($"{pickingPath}/traydefinitions", timeoutSeconds: 30);
    }

    public async Task<IEnumerable<TrayHistory>> GetPickingTrayHistory(int trayNumber, int limit = 1) {
        var res = await webapi.GetExpectResultMessageAsync<IEnumerable<TrayHistory>>($"{pickingPath}/trayhistory/{trayNumber}/{limit}", SerializationMethod.Json, 30);
        if (res.Success)
            return res.Result!;
        return new List<TrayHistory>();
    }
}
