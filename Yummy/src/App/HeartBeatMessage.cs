/*
 * Defines a heartbeat as a command and its resulting event. HeartBeatCommand.Accept produces a
 * HeartBeatEvent that carries the same message under a new Guid rather than the command's Id. Both
 * types wrap themselves for sending through Envelope<T>.Create with the org code, user and station
 * and a null last argument, and the event is always on the LocalOrg stream.
 */
using Yummy.Types;

namespace Yummy.App;


// Command
public class HeartBeatCommand : IYummyQueuedCommand
{
    public Guid Id { get; }
    public string Message { get; }

    public HeartBeatCommand(Guid id, string message)
    {
        this.Id = id;
        this.Message = message;
    }

    public HeartBeatEvent Accept()
    {
        return new HeartBeatEvent(Guid.NewGuid(), Message);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<HeartBeatCommand>.Create(this, orgCode, username, stationName, null);
    }
}


// Event
public class HeartBeatEvent : IYummyEvent, IMessage
{
    public int EventStream => (int)Streams.LocalOrg;
    public Guid Id { get; }
    public string Message { get; }

    public HeartBeatEvent(Guid id, string message)
    {
        this.Id = id;
        this.Message = message;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<HeartBeatEvent>.Create(this, orgCode, username, stationName, null);
    }
}
