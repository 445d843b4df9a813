using Yummy.List;

namespace Yummy.Agronomy.Messages;

/// <summary>
/// Local only: tells this station's cultivar list that a cultivar was deleted.
/// </summary>
public record CultivarDeletedOperation(Guid Id, Cultivar Cultivar) : IYummyOperation
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
        => Envelope<CultivarDeletedOperation>.Create(this, orgCode, username, stationName);
}
