/*
 * Serves cage lists and scan ranges by handing each call straight to a CageWebQuery, so its
 * results, failures and logging are exactly those of the web query; it also registers to receive
 * cage scanned and weighed events.
 */
using Yummy.Agronomy;
using Yummy.Picking;
using Yummy.Serialisation;
using Yummy.Types;

namespace GalviVan.Picking;

public class CageLocalQuery : ICageQuery,
    IAsyncMessageConsumer<CageScannedEvent>,
    IAsyncMessageConsumer<CageWeighedEvent>
{
    private readonly CageWebQuery webQuery;

    public CageLocalQuery(CageWebQuery webQuery)
    {
        this.webQuery = webQuery;
    }

    public Task<ResultMessage<CagePacket>> GetCagesAsync()
    {
        return webQuery.GetCagesAsync();
    }

    public Task<ResultMessage<CageScanPacket>> GetScansAsync(DateTime start, DateTime end)
    {
        return webQuery.GetScansAsync(start, end);
    }

    public async Task ConsumeAsync(IEnvelope<CageScannedEvent> message)
    {
    }

    public async Task ConsumeAsync(IEnvelope<CageWeighedEvent> message)
    {
    }
}
