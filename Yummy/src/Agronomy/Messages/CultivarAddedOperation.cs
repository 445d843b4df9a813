using Yummy.List;

namespace Yummy.Agronomy.Messages;

/// <summary>
/// Local only: tells this station's cultivar list that a cultivar was added.
/// </summary>
public record CultivarAddedOperation(Guid Id, Cultivar Cultivar) : IYummyOperation
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
        => Envelope<CultivarAddedOperation>.Create(this, orgCode, username, stationName);
}
