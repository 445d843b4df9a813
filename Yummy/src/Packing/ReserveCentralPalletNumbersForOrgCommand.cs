/*
 * Command to reserve central pallet numbers for one org code, with an integer range limit; Accept
 * yields a reserved event and Envelop wraps the command.
 */
using System;
using Yummy.Types;

namespace Yummy.Packing;

public class ReserveCentralPalletNumbersForOrgCommand : IYummyCommand
{
    public ReserveCentralPalletNumbersForOrgCommand(Guid id, string orgCode, int rangeLimit)
    {
        this.id = id;
        this.orgCode = orgCode;
        this.rangeLimit = rangeLimit;
    }

    /// <summary>
    /// The event gets a fresh Guid, not this command's Id, and carries only the org code and range
    /// limit.
    /// </summary>
    public CentralPalletNumbersReservedEvent Accept()
    {
        return new CentralPalletNumbersReservedEvent(Guid.NewGuid(), orgCode, rangeLimit);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<ReserveCentralPalletNumbersForOrgCommand>.Create(this, orgCode, username, stationName);
    }

    private readonly Guid id;
    private readonly string orgCode;

    public Guid Id => id;

    public string OrgCode => orgCode;
    private readonly int rangeLimit;
    public int RangeLimit => rangeLimit;
}
