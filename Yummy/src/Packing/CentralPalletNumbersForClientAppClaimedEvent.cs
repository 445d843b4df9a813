/*
 * Event on stream 50 recording that central pallet numbers were claimed for a client app,
 * identified by org code, user and station, with a Limit count. The payload keeps its own copies
 * of org, user and station.
 */
using System;
using Yummy.Types;

namespace Yummy.Packing;

public class CentralPalletNumbersForClientAppClaimedEvent: IYummyEvent
{
    private readonly Guid id;
    private readonly string orgCode;
    private readonly string stationName;
    private readonly string username;
    private readonly int limit;

    public CentralPalletNumbersForClientAppClaimedEvent(Guid id, string orgCode, string username, string stationName, int limit)
    {
        this.id = id;
        this.orgCode = orgCode;
        this.username = username;
        this.stationName = stationName;
        this.limit = limit;
    }
    /// <summary>
    /// These parameters hide the fields of the same names. Envelope.Create receives the arguments,
    /// not the stored orgCode, username and stationName, so the envelope and payload values can
    /// differ.
    /// </summary>
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<CentralPalletNumbersForClientAppClaimedEvent>.Create(this,orgCode,username,stationName);
    }
    
    public int EventStream { get => 50; }
    public Guid Id => id;
    public string OrgCode => orgCode;
    public string StationName => stationName;
    public string Username => username;
    public int Limit => limit;
}
