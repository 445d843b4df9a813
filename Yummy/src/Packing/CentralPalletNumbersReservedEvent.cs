/*
 * Event on stream 50 recording a central pallet number reservation for one organisation with a
 * range limit. The stored orgCode is separate from the orgCode argument given to Envelop, and
 * Envelope.Create receives only that argument.
 */
using System;
using Yummy.Types;

namespace Yummy.Packing;

public class CentralPalletNumbersReservedEvent: IYummyEvent
{
    private readonly Guid id;
    private readonly string orgCode;
    private readonly int rangeLimit;

    public CentralPalletNumbersReservedEvent(Guid id, string orgCode, int rangeLimit)
    {
        this.id = id;
        this.orgCode = orgCode;
        this.rangeLimit = rangeLimit;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<CentralPalletNumbersReservedEvent>.Create(this,orgCode,username,stationName);
    }
    
    public int EventStream { get => 50; }
    public Guid Id => id;
    public string OrgCode => orgCode;
    public int RangeLimit => rangeLimit;
}
