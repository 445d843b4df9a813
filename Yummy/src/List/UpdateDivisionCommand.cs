/*
 * Turns a division update request into a DivisionUpdatedEvent through Accept, or wraps the command
 * itself with organisation, user and station details through Envelop.
 */
using System;
using Yummy.Types;

// ReSharper disable once CheckNamespace - intel-sense
namespace Yummy.List;

// New command to update a Division
public record UpdateDivisionCommand(
    Guid Id,
    string DivisionCode,
    string Name,
    bool IsDefault,
    bool Archived,
    string CostCentreCode) : IYummyCommand
{
    /// <summary>
    /// Each call makes a fresh Guid, so the event's Id never equals the command's Id and repeated
    /// calls yield distinct events.
    /// </summary>
    public DivisionUpdatedEvent Accept()
    {
        // The final argument sets the event stream to 5.
        return new DivisionUpdatedEvent(
            Guid.NewGuid(),
            DivisionCode,
            Name,
            IsDefault,
            Archived,
            CostCentreCode,
            5);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<UpdateDivisionCommand>.Create(this, orgCode, username, stationName);
    }
}
