using Yummy.List;

namespace Yummy.Agronomy.Messages;

/// <summary>
/// Local only: tells this station's cultivar list that a cultivar was edited.
/// </summary>
public record CultivarEditedOperation(Guid Id, Cultivar Cultivar) : IYummyOperation
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
        => Envelope<CultivarEditedOperation>.Create(this, orgCode, username, stationName);
}
