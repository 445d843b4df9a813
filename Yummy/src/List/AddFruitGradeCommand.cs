using System;
using Yummy.Types;

// ReSharper disable once CheckNamespace // Intellisense
namespace Yummy.List;

/// <summary>
///     Represents a command for adding a new grade.
/// </summary>
/// <param name="Id">The unique identifier of the command.</param>
/// <param name="GradeId">Unique Code</param>
/// <param name="Description">Human Meaningful</param>
public record AddFruitGradeCommand(
    Guid Id,
    string GradeId,
    string Description
) : IYummyCommand
{
    /// <summary>
    ///     Converts the command into an event.
    /// </summary>
    /// <returns>
    ///     The event resulting from the command
    /// </returns>
    public FruitGradeAddedEvent Accept()
    {
        // 103 is written out rather than left to the event's default, so changing that default
        // does not change what this command emits. The event also gets a fresh Guid instead of the
        // command's Id.
        return new FruitGradeAddedEvent(Guid.NewGuid(), GradeId, Description, 103);
    }

    /// <inheritdoc />
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        // Wraps the command itself, not the event that Accept would produce.
        return Envelope<AddFruitGradeCommand>.Create(this, orgCode, username, stationName);
    }
}
