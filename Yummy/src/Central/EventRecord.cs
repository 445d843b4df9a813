/*
 * Represents a stored event as flat columns plus the serialised envelope text, and converts
 * between that form and envelopes. The FromEnvelope methods serialise an envelope with the chosen
 * method and copy its identifying fields. They leave Id, Version and ServerSyncTime null for later
 * filling through the setters. ToEnvelope reverses the step using the recorded method.
 */
using System;
using Yummy.Serialisation;
using Yummy.Types;

namespace Yummy.Central;

public class EventRecord
{
    public EventRecord(long? id, Guid eventId, Guid? aggregateId, string data, string eventType, long? version, string orgCode, string username, string stationName, DateTimeOffset eventTime, DateTimeOffset? serverSyncTime, int? stream, SerializationMethod? serializationMethod = Yummy.Serialisation.SerializationMethod.JSON)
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
        SerializationMethod = serializationMethod;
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

    /// <summary>
    /// Stamps local time together with its offset.
    /// </summary>
    public void SetServerSyncTime()
    {
        ServerSyncTime = DateTimeOffset.Now;
    }
    
    /// <summary>
    /// Takes an int while Version holds a long?, so a version set here is limited to the int range.
    /// </summary>
    public void SetVersion (int version)
    {
        Version = version;
    }

    public Envelope<T> ToEnvelope<T>() where T : IYummyEvent
    {
        // Data must have been written with this same method. A null SerializationMethod throws
        // InvalidOperationException at .Value.
        return Utils.GetSerializer(SerializationMethod.Value).Deserialize<Envelope<T>>(Data);
    }

    /// <summary>
    /// The event id and stream come from the typed body TBody, and the body type name comes from
    /// the envelope.
    /// </summary>
    public static EventRecord FromEnvelope<T>(Envelope<T> env, SerializationMethod serializationMethod) where T : IYummyEvent
    {
        var data = Utils.GetSerializer(serializationMethod).SerializeToString(env);
        return new EventRecord(
            null,
            env.TBody.Id,
            env.AggregateId,
            data,
            env.BodyType,
            null,
            env.OrgCode,
            env.Username,
            env.StationName,
            env.Time,
            null,
            env.TBody.EventStream,
            serializationMethod
        );
    }

    public static EventRecord FromEnvelope(
        IEnvelope env,
        SerializationMethod serializationMethod
    )
    {
        // The untyped envelope's body must implement IYummyEvent to supply the event id and
        // stream. Any other body throws ArgumentOutOfRangeException before anything is serialised.
        if (env.GetMessage() is not IYummyEvent evt)
        {
            throw new ArgumentOutOfRangeException(nameof(env), "Envelope body must be an IYummyEvent");
        }
        
        var data = Utils.GetSerializer(serializationMethod).SerializeToString(env);
        return new EventRecord(
            null,
            evt.Id,
            env.AggregateId,
            data,
            env.BodyType,
            null,
            env.OrgCode,
            env.Username,
            env.StationName,
            env.Time,
            null,
            evt.EventStream,
            serializationMethod
        );
    }
}
