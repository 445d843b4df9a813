/*
 * An event carrying one weather reading with an id; Envelop wraps it with no aggregate id, so the
 * id travels only inside the event.
 */
using Yummy.Types;

namespace Yummy.Weather;

public class WeatherDataAcquiredEvent : IYummyEvent
{
  private readonly Guid id;
  private readonly WeatherRecord info;

  public WeatherDataAcquiredEvent(Guid id, WeatherRecord info)
  {
    this.id = id;
    this.info = info;
  }
  
  public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<WeatherDataAcquiredEvent>.Create(this, orgCode, username, stationName, null);

  public int EventStream => 56;
  public Guid Id => id;
  public WeatherRecord Info => info;
}
