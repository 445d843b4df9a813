/*
 * One timestamped set of readings from a weather station, serialized with protobuf-net. Every
 * reading is nullable, so a value the station did not report stays null instead of becoming zero.
 * The public constructor sets every property once and the setters are private, so an instance does
 * not change after creation except during deserialization.
 */
using ProtoBuf;

namespace Yummy.Weather;

[ProtoContract]
public class WeatherRecord
{
    /// <summary>
    /// A parameterless constructor that lets protobuf-net create the object before filling the
    /// private setters when reading data.
    /// </summary>
    private WeatherRecord()
    {
    }

    public WeatherRecord(int stationId, DateTime timestamp, double? outdoorTemperature, double? outdoorHumidity, double? dewPoint,
        double? heatIndex, double? windChill, double? barometricPressure, double? rain, double? windSpeed, double? windAverage,
        double? peakWind, double? windDirection, double? indoorTemperature, double? indoorHumidity)
    {
        StationId = stationId;
        Timestamp = timestamp;
        OutdoorTemperature = outdoorTemperature;
        OutdoorHumidity = outdoorHumidity;
        DewPoint = dewPoint;
        HeatIndex = heatIndex;
        WindChill = windChill;
        BarometricPressure = barometricPressure;
        Rain = rain;
        WindSpeed = windSpeed;
        WindAverage = windAverage;
        PeakWind = peakWind;
        WindDirection = windDirection;
        IndoorTemperature = indoorTemperature;
        IndoorHumidity = indoorHumidity;
    }

    /// <summary>
    /// The ProtoMember numbers are the wire field tags; changing or reusing one makes previously
    /// stored records read into the wrong property.
    /// </summary>
    [ProtoMember(1)] public int StationId { get; private set; }
    [ProtoMember(2)] public DateTime Timestamp { get; private set; }
    [ProtoMember(3)] public double? OutdoorTemperature { get; private set; }
    [ProtoMember(4)] public double? OutdoorHumidity { get; private set; }
    [ProtoMember(5)] public double? DewPoint { get; private set; }
    [ProtoMember(6)] public double? HeatIndex { get; private set; }
    [ProtoMember(7)] public double? WindChill { get; private set; }
    [ProtoMember(8)] public double? BarometricPressure { get; private set; }
    [ProtoMember(9)] public double? Rain { get; private set; }
    [ProtoMember(10)] public double? WindSpeed { get; private set; }
    [ProtoMember(11)] public double? WindAverage { get; private set; }
    [ProtoMember(12)] public double? PeakWind { get; private set; }
    [ProtoMember(13)] public double? WindDirection { get; private set; }
    [ProtoMember(14)] public double? IndoorTemperature { get; private set; }
    [ProtoMember(15)] public double? IndoorHumidity { get; private set; }
}
