/*
 * Fetches pick records and deleted record ids from the web API under the pickrecord path, building
 * each request URL from the times given. Every method wraps the call in a try block: any exception
 * is logged and returned as a failed ResultMessage carrying the exception message, so callers
 * check Success rather than catch. All requests pass 30 as the timeout; GetOne asks for
 * MessagePack and the rest ask for JSON.
 */
using Yummy.Picking;
using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Picking;

public class PickRecordWebQuery : IRegularQuery<PickRecord, Guid>,
    ITimeframeQuery<PickRecord> {
    private const string path = "pickrecord";

    private readonly YummyWebApiClient webapi;
    private readonly Yummy.Logging.ILoggerFacade logger;

    public PickRecordWebQuery(YummyWebApiClient apiClient, Yummy.Logging.ILoggerFacade logger) {
        webapi = apiClient;
        this.logger = logger;
    }

    public async Task<ResultMessage<IEnumerable<Guid>>> GetDeletedAsync(DateTimeOffset sinceModifiedTime) {
        try {
            // Times are written to millisecond precision with no offset, so the offset is sent as
            // its own segment in hours; a time at +10:00 adds a segment of 10.
            return await webapi
                .GetExpectResultMessageAsync<IEnumerable<Guid>>($"{path}/deleted/{sinceModifiedTime:yyyy-MM-ddTHH:mm:ss.fff}/{sinceModifiedTime.Offset.TotalHours}",
                    SerializationMethod.Json, 30);
        } catch (Exception exc) {
            logger.Error(exc);
            return ResultMessage<IEnumerable<Guid>>.Fail(exc.Message);
        }
    }

    public async Task<ResultMessage<IEnumerable<PickRecord>>?> GetPeriodAsync(DateTime start, DateTime end) {
        try {
            // Unlike the other queries, start and end are DateTime and no offset segment is sent,
            // so the server receives only the clock text.
            return await webapi.GetExpectResultMessageAsync<IEnumerable<PickRecord>>(
                $"{path}/period/{start:yyyy-MM-ddTHH:mm:ss.fff}/{end:yyyy-MM-ddTHH:mm:ss.fff}",
                SerializationMethod.Json, 30);
        } catch (Exception exc) {
            logger.Error(exc);
            return ResultMessage<IEnumerable<PickRecord>>.Fail(exc.Message);
        }
    }

    public async Task<ResultMessage<IEnumerable<PickRecord>>?> PullChangesAsync(DateTimeOffset sinceModifiedTime, DateTimeOffset windowStart) {
        try {
            // Both the change cutoff and the window start carry their own offset segment, which
            // gives four time segments in all.
            return await webapi.GetExpectResultMessageAsync<IEnumerable<PickRecord>>(
                $"{path}/pullchanges/{sinceModifiedTime:yyyy-MM-ddTHH:mm:ss.fff}/{sinceModifiedTime.Offset.TotalHours}/{windowStart:yyyy-MM-ddTHH:mm:ss.fff}/{windowStart.Offset.TotalHours}",
                SerializationMethod.Json, 30);
        } catch (Exception exc) {
            logger.Error(exc);
            return ResultMessage<IEnumerable<PickRecord>>.Fail(exc.Message);
        }
    }

    public async Task<ResultMessage<IEnumerable<PickRecord>>?> PullSinceAsync(DateTimeOffset since) {
        try {
            return await webapi.GetExpectResultMessageAsync<IEnumerable<PickRecord>>($"{path}/since/{since:yyyy-MM-ddTHH:mm:ss.fff}", SerializationMethod.Json, 30);
        } catch (Exception exc) {
            logger.Error(exc);
            return ResultMessage<IEnumerable<PickRecord>>.Fail(exc.Message);
        }
    }

    public async Task<ResultMessage<PickRecord>?> GetOne(int PickRecordId) {
        try {
            return await webapi.GetExpectResultMessageAsync<PickRecord>($"{path}/one/{PickRecordId}", SerializationMethod.MessagePack, 30);
        } catch (Exception exc) {
            logger.Error(exc);
            return ResultMessage<PickRecord>.Fail(exc.Message);
        }
    }
}
