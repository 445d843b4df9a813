using System;
using Yummy.Types;

// ReSharper disable once CheckNamespace // Intellisense
namespace Yummy.List;

/// <summary>
///     Represents an event indicating that an grade has been updated.
/// </summary>
/// <param name="Id">The unique identifier of the event.</param>
/// <param name="GradeId">Unique Code</param>
/// <param name="Description">Human Meaningful</param>
/// <param name="Order">Sorting Position</param>
/// <param name="IsArchived">Soft Deleted</param>
/// <param name="EventStream">Stream Mapping</param>
public record FruitGradeUpdatedEvent(
    Guid Id,
    string OldGradeId,
    string GradeId,
    string Description,
    int Order,
    bool IsArchived,
    int EventStream = 103
) : IYummyEvent, IStayLocal
{
    /// <inheritdoc />
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        // The event holds both OldGradeId and GradeId, so a receiver can still find the grade by
        // its previous code when the code itself changes.
        return Envelope<FruitGradeUpdatedEvent>.Create(this, orgCode, username, stationName);
    }
}
