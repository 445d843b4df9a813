/*
 * Holds one position fix: longitude and latitude as doubles, the time it was taken and the station
 * name. The constructor sets all of them, and outside code can only read them.
 */
using System;
using Newtonsoft.Json;
using Yummy.Types;

namespace Yummy.Equipment;

public class Geoposition
{
    public Geoposition(double longitude, double latitude, DateTimeOffset timestamp, string stationName)
    {
        Longitude = longitude;
        Latitude = latitude;
        Timestamp = timestamp;
        StationName = stationName;
    }
    
    public string StationName { get; private set; }
    public double Longitude { get; private set; }
    public double Latitude { get; private set; }
    public DateTimeOffset Timestamp { get; private set; }
}
