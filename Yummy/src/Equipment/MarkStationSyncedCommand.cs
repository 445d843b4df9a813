/*
 * Command recording a station sync, with an id, event count, app version, machine sync time,
 * device id and device info. The constructor sets every field once, and the getters only read
 * them. Envelop hands the command, with organisation code, user name and station name, to
 * Envelope.Create to build the IEnvelope.
 */
using System;
using Newtonsoft.Json;
using Yummy.Types;

namespace Yummy.Equipment;

public class MarkStationSyncedCommand : IYummyCommand
{
    private readonly Guid id;
    private readonly int eventCount;
    private readonly string appVersion;
    /// <summary>
    /// DateTimeOffset keeps the machine's UTC offset with the sync time.
    /// </summary>
    private readonly DateTimeOffset machineSyncTime;
    private readonly string deviceId;
    private readonly string deviceInfo;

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
    
    public DateTimeOffset MachineSyncTime
    {
        get { return machineSyncTime; }
    }
    
    public string DeviceId
    {
        get { return deviceId; }
    }
    
    public string DeviceInfo
    {
        get { return deviceInfo; }
    }

    public MarkStationSyncedCommand(Guid id, int eventCount, string appVersion, DateTimeOffset machineSyncTime, string deviceId, string deviceInfo)
    {
        this.id = id;
        this.eventCount = eventCount;
        this.appVersion = appVersion;
        this.machineSyncTime = machineSyncTime;
        this.deviceId = deviceId;
        this.deviceInfo = deviceInfo;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<MarkStationSyncedCommand>.Create(this, orgCode, username, stationName);
    }
}
