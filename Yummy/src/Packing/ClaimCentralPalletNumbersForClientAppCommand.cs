/*
 * Holds a request to claim central pallet numbers for a client app, fixed at construction with an
 * org code, user, station and an integer limit. Accept turns it into a claimed event, and Envelop
 * wraps the command itself for sending.
 */
using System;
using Yummy.Types;

namespace Yummy.Packing;

public class ClaimCentralPalletNumbersForClientAppCommand : IYummyCommand
{
    public ClaimCentralPalletNumbersForClientAppCommand(Guid id, string orgCode, string username, string stationName, int limit)
    {
        this.id = id;
        this.orgCode = orgCode;
        this.username = username;
        this.stationName = stationName;
        this.limit = limit;
    }

    /// <summary>
    /// Builds the event from the stored fields but with a fresh Guid, so the event's id never
    /// matches this command's Id.
    /// </summary>
    public CentralPalletNumbersForClientAppClaimedEvent Accept()
    {
        return new CentralPalletNumbersForClientAppClaimedEvent(Guid.NewGuid(), orgCode, username, stationName, limit);
    }

    /// <summary>
    /// Uses its own org, user and station arguments rather than the stored fields, so the two sets
    /// can differ.
    /// </summary>
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<ClaimCentralPalletNumbersForClientAppCommand>.Create(this, orgCode, username, stationName);
    }

    private readonly Guid id;
    private readonly string orgCode;

    public Guid Id => id;
    public string OrgCode => orgCode;

    private readonly string stationName;
    private readonly string username;
    public string StationName => stationName;
    public string Username => username;
    private readonly int limit;
    public int Limit => limit;
}
