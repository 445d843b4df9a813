/*
 * Models removing a packer from a location for a work date, as a command whose Accept turns it
 * into the matching event, plus an event for rolling balances over for a location and date; each
 * record wraps itself in an envelope with organisation code, user name and station name.
 */
using System;
using Yummy.Types;

namespace Yummy.Packing.PunnetIssue;

public record PackerRemovedEvent(Guid Id, int EmployeeId, int LocationId, DateTime WorkDate, int EventStream = 90) : IYummyEvent
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<PackerRemovedEvent>.Create(this, orgCode, username, stationName);
    }
}

public record RemovePackerCommand(Guid Id, int EmployeeId, int LocationId, DateTime WorkDate) : IYummyCommand
{
    /// <summary>
    /// Copies the command's four fields unchanged, leaving EventStream at its default of 90.
    /// </summary>
    public PackerRemovedEvent Accept()
    {
        return new PackerRemovedEvent(Id, EmployeeId, LocationId, WorkDate);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<RemovePackerCommand>.Create(this, orgCode, username, stationName);
    }
}

/// <summary>
/// Defaults to stream 53 rather than 90 and also implements IStayLocal.
/// </summary>
public record BalancesRolledOverEvent(Guid Id, DateTime WorkDate, int LocationId, bool OverwriteIfExists, int EventStream = 53) : IYummyEvent, IStayLocal
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<BalancesRolledOverEvent>.Create(this, orgCode, username, stationName);
    }
}
