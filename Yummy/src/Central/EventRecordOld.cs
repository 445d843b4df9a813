/*
 * Holds one stored event as a serialized envelope plus its metadata, using Newtonsoft.Json with
 * Utils.JsonSettings in both directions. FromEnvelope builds an EventRecord from an envelope, and
 * ToEnvelope reads Data back into a typed envelope. After construction, a record changes only
 * through the three Set methods.
 */
using System;
using Newtonsoft.Json;
using Yummy.Serialisation;
using Yummy.Types;

namespace Yummy.Central;

public class EventRecordOld
{
    /// <summary>
    /// Leaves every property at its default. It is reachable only from inside the class or through
    /// reflection.
    /// </summary>
    private EventRecordOld()
    {
    }

    /// <summary>
    /// SerializationMethod is not a parameter, so it stays null until SetSerializationMethod is
    /// called.
    /// </summary>
    public EventRecordOld(
        long? id,
        Guid eventId,
        Guid? aggregateId,
        string data,
        string eventType,
        long? version,
        string orgCode,
        string username,
        string stationName,
        DateTimeOffset eventTime,
        DateTimeOffset? serverSyncTime,
        int? stream
    )
    {
        Id = id;
        EventId = eventId;
        AggregateId = aggregateId;
        Data = data;
        EventType = eventType;
        Version = version;
        OrgCode = orgCode;
        Username = username;
        StationName = stationName;
        EventTime = eventTime;
        ServerSyncTime = serverSyncTime;
        Stream = stream;
    }

    public long? Id { get; private set; }
    public Guid EventId { get; private set; }
    public Guid? AggregateId { get; private set; }
    public string Data { get; private set; }
    public string EventType { get; private set; }
    public long? Version { get; private set; }
    public string OrgCode { get; private set; }
    public string Username { get; private set; }
    public string StationName { get; private set; }
    public DateTimeOffset EventTime { get; private set; }
    public DateTimeOffset? ServerSyncTime { get; private set; }
    public int? Stream { get; private set; }
    public SerializationMethod? SerializationMethod { get; private set; }

    public void SetServerSyncTime()
    {
        ServerSyncTime = DateTimeOffset.Now;
    }

    /// <summary>
    /// The int argument widens into the nullable long Version.
    /// </summary>
    public void SetVersion(int version)
    {
        Version = version;
    }

    public Envelope<T> ToEnvelope<T>() where T : IYummyEvent
    {
        // Data is always read as JSON here, whatever SerializationMethod holds. The null-forgiving
        // operator hides the null that Newtonsoft returns when Data is the JSON literal null.
        return JsonConvert.DeserializeObject<Envelope<T>>(Data, Utils.JsonSettings)!;
    }

    public static EventRecord FromEnvelope<T>(Envelope<T> env) where T : IYummyEvent
    {
        var dataJson = JsonConvert.SerializeObject(env, Utils.JsonSettings);
        var streamUUID = env.AggregateId;

        // Id, version and server sync time start null. The stream comes from the event body, and
        // the method is fixed to JSON to match how Data was written.
        return new EventRecord(
            null,
            env.TBody.Id,
            streamUUID,
            dataJson,
            env.BodyType,
            null,
            env.OrgCode,
            env.Username,
            env.StationName,
            env.Time,
            null,
            env.TBody.EventStream,
            Yummy.Serialisation.SerializationMethod.JSON
        );
    }

    public static EventRecord FromEnvelope(IEnvelope env)
    {
        // A body that is not an IYummyEvent is rejected with ArgumentOutOfRangeException before
        // anything is serialized.
        var evt = env.GetMessage() as IYummyEvent;
        if (evt == null)
        {
            throw new ArgumentOutOfRangeException(nameof(env), "Envelope body must be an IYummyEvent");
        }

        var dataJson = JsonConvert.SerializeObject(env, Utils.JsonSettings);
        var streamUUID = env.AggregateId;

        return new EventRecord(
            null,
            evt.Id,
            streamUUID,
            dataJson,
            env.BodyType,
            null,
            env.OrgCode,
            env.Username,
            env.StationName,
            env.Time,
            null,
            evt.EventStream,
            Yummy.Serialisation.SerializationMethod.JSON
        );
    }

    public void SetSerializationMethod(SerializationMethod method)
    {
        SerializationMethod = method;
    }
}
