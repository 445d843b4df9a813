/*
 * Fetches cages and cage scans from the web API under the "cage" path as MsgPack, turning any
 * exception into a logged, failed ResultMessage so callers get a result instead of a throw.
 */
using Yummy.Logging;
using Yummy.Picking;
using Yummy.Serialisation;
using Yummy.Types;

namespace GalviVan.Picking;

public class CageWebQuery : ICageQuery
{
    private const string path = "cage";

    private readonly YummyWebApiClient webapi;
    private readonly ILoggerFacade logger;

    public CageWebQuery(YummyWebApiClient apiClient, ILoggerFacade logger)
    {
        webapi = apiClient;
        this.logger = logger;
    }


    public async Task<ResultMessage<CagePacket>> GetCagesAsync()
    {
        try
        {
            return await webapi.GetExpectResultMessageAsync<CagePacket>(path, SerializationMethod.MsgPack, 30);
        }
        catch (Exception e)
        {
            logger.Error(e);
            return ResultMessage<CagePacket>.Fail(e.Message);
        }
    }

    public async Task<ResultMessage<CageScanPacket>> GetScansAsync(DateTime start, DateTime end)
    {
        try
        {
            // Both bounds are written with millisecond precision and a literal T as separate path
            // segments after "cage"; the format has no offset specifier, so no time zone is sent
            // whatever the DateTime Kind.
            return await webapi.GetExpectResultMessageAsync<CageScanPacket>($"{path}/{start:yyyy-MM-ddTHH:mm:ss.fff}/{end:yyyy-MM-ddTHH:mm:ss.fff}",
                SerializationMethod.MsgPack,
                30);
        }
        catch (Exception e)
        {
            logger.Error(e);
            return ResultMessage<CageScanPacket>.Fail(e.Message);
        }
    }
}
