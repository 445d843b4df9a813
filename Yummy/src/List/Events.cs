/*
 * Defines the division created and updated events and the create command as records. Accepting the
 * command builds a created event from its fields. Each record can wrap itself in a typed envelope
 * carrying the organisation code, user name and station name.
 */
using System;
using Yummy.Types;

namespace Yummy.List;

//===========================Divisions ==============================

//Registered
public record DivisionCreatedEvent(Guid Id, string DivisionCode, string Name,
    bool IsDefault ,  bool Archived, string CostCentreCode, int EventStream = 5) : IYummyEvent, IStayLocal
{
    /// <summary>
    /// Wraps this record in an envelope typed by its own record type, so each record type gets its
    /// own kind of envelope.
    /// </summary>
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<DivisionCreatedEvent>.Create(this, orgCode, username, stationName);
    }
}
//Updated
public record DivisionUpdatedEvent(Guid Id, string DivisionCode, string Name,
    bool IsDefault, bool Archived, string CostCentreCode, int EventStream = 5) : IYummyEvent, IStayLocal
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<DivisionUpdatedEvent>.Create(this, orgCode, username, stationName);
    }
}

public record CreateDivisionCommand(Guid Id, string DivisionCode, string Name,
    bool IsDefault, bool Archived, string CostCentreCode): IYummyCommand
{
    public DivisionCreatedEvent Accept()
    {
        // The event gets a fresh Guid rather than the command's Id, and its EventStream takes the
        // default of 5.
        return new DivisionCreatedEvent(Guid.NewGuid(),DivisionCode, Name, IsDefault, Archived, CostCentreCode);
    }
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<CreateDivisionCommand>.Create(this, orgCode, username, stationName);
    }
}
