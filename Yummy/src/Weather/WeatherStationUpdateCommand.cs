/*
 * A command carrying a changed weather station description under an id. Like the create command,
 * it reports event stream 56 and is wrapped with no aggregate id.
 */
using Yummy.Types;

namespace Yummy.Weather;

public class WeatherStationUpdateCommand : IYummyCommand
{
  private readonly Guid id;
  private readonly WeatherStation weatherStationInfo;

  public WeatherStationUpdateCommand(Guid id, WeatherStation weatherStationInfo)
  {
    this.id = id;
    this.weatherStationInfo = weatherStationInfo;
  }

  public int EventStream => 56;

  public Guid Id => id;

  public WeatherStation WeatherStationInfo => weatherStationInfo;

  public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<WeatherStationUpdateCommand>.Create(this, orgCode, username, stationName, null);
}
