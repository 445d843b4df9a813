/*
 * A command asking for a weather station to be created from the given description. It shares event
 * stream 56 with the other weather messages, and its envelope carries no aggregate id.
 */
using Yummy.Types;

namespace Yummy.Weather;

public class WeatherStationCreateCommand : IYummyCommand
{
  private readonly Guid id;
  private readonly WeatherStation  weatherStationInfo;

  public WeatherStationCreateCommand(Guid id, WeatherStation weatherStationInfo)
  {
    this.id = id;
    this.weatherStationInfo = weatherStationInfo;
  }
  
  public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<WeatherStationCreateCommand>.Create(this, orgCode, username, stationName, null);

  public int EventStream => 56;
  public Guid Id => id;
  public WeatherStation WeatherStationInfo => weatherStationInfo;
}
