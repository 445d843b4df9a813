/*
 * Read model of a station's sync state: device id, station name, version, device info, and the
 * machine's and server's times, all with private setters.
 */
using System;

namespace Yummy.Equipment;

public class StationSyncStatus
{
    public string DeviceId { get; private set; }
    
    
    public string StationName { get; private set; }
    
    public string Version { get; private set; }
    
    public string DeviceInfo { get; private set; }
    
    public DateTimeOffset MachineDateTime { get; private set; }
    
    public DateTimeOffset ServerDateTime { get; private set; }
}
