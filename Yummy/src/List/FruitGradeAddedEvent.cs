using System;
using Yummy.Types;

// ReSharper disable once CheckNamespace // Intellisense
namespace Yummy.List;

/// <summary>
///     Represents an event indicating that an grade has been newly added.
/// </summary>
public record FruitGradeAddedEvent(
    Guid Id,
    string GradeId,
    string Description,
    int EventStream = 103
) : IYummyEvent, IStayLocal
{
    /// <inheritdoc />
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        // The envelope is typed on this event record, so it carries the event itself rather than
        // the command that produced it.
        return Envelope<FruitGradeAddedEvent>.Create(this, orgCode, username, stationName);
    }
}
