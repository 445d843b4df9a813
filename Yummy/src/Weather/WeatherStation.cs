/*
 * Describes a weather station by id, make, model, time zone and display name, serialized with
 * protobuf-net.
 */
using ProtoBuf;

namespace Yummy.Weather;

[ProtoContract]
public class WeatherStation
{
  /// <summary>
  /// Lets protobuf-net create an instance when reading; the numbered members are fixed field tags
  /// that must not change.
  /// </summary>
  private WeatherStation()
  {
  }

  public WeatherStation(int stationId, string make, string model, string timeZone, string friendlyName)
  {
    StationId = stationId;
    Make = make;
    Model = model;
    TimeZone = timeZone;
    FriendlyName = friendlyName;
  }

  [ProtoMember(1)]
  public int StationId { get; private set; }

  [ProtoMember(2)]
  public string Make { get; private set; }

  [ProtoMember(3)]
  public string Model { get; private set; }

  [ProtoMember(4)]
  public string TimeZone { get; private set; }

  [ProtoMember(5)]
  public string FriendlyName { get; private set; }
}
