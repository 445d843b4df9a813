/*
 * Event for a packer quitting a location on a date, carrying their punnet stock counts; it
 * defaults to stream 90 and wraps itself in an envelope.
 */
using System;
using Yummy.Types;

namespace Yummy.Packing.PunnetIssue;

public record PackerQuitEvent(
    Guid Id,
    int EmployeeId,
    int LocationId,
    DateTime QuitDate,
    PunnetCountRecord[] Stock,
    int EventStream = 90) : IYummyEvent
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<PackerQuitEvent>.Create(this, orgCode, username, stationName);
    }
}
