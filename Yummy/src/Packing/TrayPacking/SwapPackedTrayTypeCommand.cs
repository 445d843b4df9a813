/*
 * Turns a punnet-type swap request into a swapped event, or wraps it with organisation, user and
 * station details.
 */
using System;
using Yummy.Types;

namespace Yummy.Packing.TrayPacking;
public record SwapPackedTrayTypeCommand(
    Guid Id,
    int OldPunnetTypeId,
    int NewPunnetTypeId,
    DateTime PackedAt) : IYummyCommand
{
    public PackedTrayTypeSwappedEvent Accept()
    {
        // Each call creates a new event Id, so accepting one command twice yields two distinct
        // events.
        return new PackedTrayTypeSwappedEvent(Guid.NewGuid(), OldPunnetTypeId, NewPunnetTypeId, PackedAt, 50);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<SwapPackedTrayTypeCommand>.Create(this, orgCode, username, stationName, null);
    }
}
