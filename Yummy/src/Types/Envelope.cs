/*
 * Wraps a message with its metadata: the runtime class name of the body, the responsible
 * organization, the user, the station, an optional aggregate id and a time. New envelopes are
 * stamped with the current local time. Wrapping a new body takes every metadata field, time
 * included, from an existing envelope. The time is the only field that can change after
 * construction, through SetEventTime.
 */
namespace Yummy.Types;

public class Envelope<T> : IEnvelope<T> where T:IMessage
{
  protected readonly T tbody; //body object itself
  protected readonly string bodyType; //dotnet class name
  protected readonly string orgCode; // which organization is responsible for this message
  protected readonly string? username; // logged in user who did this event
  protected readonly string stationName;
  protected readonly Guid? aggregateId; // guid of the aggregated entity, like asset, job, employee, etc
  protected DateTimeOffset time;

  public Envelope(T tbody, string bodyType, string orgCode, string? username, string stationName, Guid? aggregateId, DateTimeOffset time)
  {
    this.tbody = tbody;
    this.bodyType = bodyType;
    this.orgCode = orgCode;
    this.username = username;
    this.stationName = stationName;
    this.aggregateId = aggregateId;
    this.time = time;
  }

  public static Envelope<T> Create(T message, string orgCode, string username, string stationName, Guid? uuid = null)
    => new Envelope<T>(message, CreateDefaultBodyTypeFor(message!.GetType()),
      orgCode, username, stationName, uuid, DateTimeOffset.Now);

  public static Envelope<T> Create(T body, IEnvelope old)
    => new Envelope<T>(body, CreateDefaultBodyTypeFor(body!.GetType()),
      old.OrgCode, old.Username, old.StationName, old.AggregateId, old.Time);

  public IMessage GetMessage() => tbody!;

  public void SetEventTime(DateTimeOffset eventTime)
  {
    time = eventTime;
  }

  public T TBody => tbody;
  public string BodyType => bodyType;
  public string OrgCode => orgCode;
  public string? Username => username;
  public string StationName => stationName;
  public Guid? AggregateId => aggregateId;
  public DateTimeOffset Time => time;

  /// <summary>
  /// Uses the short class name without namespace, e.g. "WeatherStationCreateCommand", taken from
  /// the body's runtime type rather than from T.
  /// </summary>
  public static string CreateDefaultBodyTypeFor(Type type) => type.Name;
}
