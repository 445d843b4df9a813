/*
 * Command recording that a station has synced, with an id, an event count, an app version and the
 * machine's sync time. The constructor fixes every value, and Envelop wraps the command with
 * organisation code, user name and station name through Envelope.Create.
 */
using System;
using Newtonsoft.Json;
using Yummy.Types;

namespace Yummy.Equipment;

public class MarkStationAsSyncedCommand : IYummyCommand
{
    private readonly Guid id;
    private readonly int eventCount;
    private readonly string appVersion;
    /// <summary>
    /// A plain DateTime, so no UTC offset is stored with the sync time.
    /// </summary>
    private readonly DateTime machineSyncTime;

    public Guid Id
    {
        get { return id; }
    }

    public int EventCount
    {
        get { return eventCount; }
    }

    public string AppVersion
    {
        get { return appVersion; }
    }
    
    public DateTime MachineSyncTime
    {
        get { return machineSyncTime; }
    }

    public MarkStationAsSyncedCommand(Guid id, int eventCount, string appVersion, DateTime machineSyncTime)
    {
        this.id = id;
        this.eventCount = eventCount;
        this.appVersion = appVersion;
        this.machineSyncTime = machineSyncTime;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<MarkStationAsSyncedCommand>.Create(this, orgCode, username, stationName);
    }
}
