/*
 * Command to quit a packer with their stock; Accept yields a PackerQuitEvent, while Envelop wraps
 * the command itself.
 */
using System;
using Yummy.Types;

namespace Yummy.Packing.PunnetIssue;

public record QuitPackerCommand(Guid Id, int EmployeeId, int LocationId, DateTime QuitDate, PunnetCountRecord[] Stock) : IYummyCommand
{
    public PackerQuitEvent Accept()
    {
        // The event gets the same Stock array reference, and its EventStream defaults to 90.
        return new PackerQuitEvent(Id, EmployeeId, LocationId, QuitDate, Stock);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<QuitPackerCommand>.Create(this, orgCode, username, stationName);
    }
}
