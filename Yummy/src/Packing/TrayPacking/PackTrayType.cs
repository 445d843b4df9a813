/*
 * Defines a command to delete packed trays and two events for tray deletion and punnet-type swaps.
 * The command's Accept produces the deletion event, and each message wraps itself in an envelope
 * carrying organisation, user and station.
 */
using Yummy.Types;

namespace Yummy.Packing.TrayPacking;

public record PackedTraysDeletedEvent(Guid Id, DateTime PackedAt, int PunnetTypeId, int EventStream=50) : IYummyEvent, IStayLocal
{
    public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<PackedTraysDeletedEvent>.Create(this, orgCode, username, stationName);
}
public record DeletePackedTraysCommand(Guid Id, DateTime PackedAt, int PunnetTypeId) : IYummyCommand
{
    /// <summary>
    /// Accept gives the event a new Guid rather than reusing the command's Id. Only PackedAt and
    /// PunnetTypeId carry over, and EventStream keeps its default.
    /// </summary>
    public PackedTraysDeletedEvent Accept() => new(Guid.NewGuid(), PackedAt, PunnetTypeId);
    public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<DeletePackedTraysCommand>.Create(this, orgCode, username, stationName);
}
public record PackedTrayTypeSwappedEvent(Guid Id, int OldPunnetTypeId, int NewPunnetTypeId, DateTime PackedAt, int EventStream=50) : IYummyEvent, IStayLocal
{
    public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<PackedTrayTypeSwappedEvent>.Create(this, orgCode, username, stationName);
}
