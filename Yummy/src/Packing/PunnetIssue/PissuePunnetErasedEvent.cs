/*
 * Records that punnet issue entries for one pack date and punnet type were erased, and lists the
 * ids of the removed entries. The erase command's Accept creates it with the command's own id.
 * Envelop wraps it with org, user and station.
 */
using Yummy.Types;

#pragma warning disable CS8618

namespace Yummy.Packing.PunnetIssue;

public class PissuePunnetErasedEvent : IYummyEvent, IStayLocal
{
    public PissuePunnetErasedEvent(Guid id, DateTime packDate, int punnetTypeId, int? targetPunnetTypeId, Guid[] packingPunnetIds, int eventStream = (int)Yummy.Types.EventStream.Packing)
    {
        Id = id;
        PackDate = packDate;
        PunnetTypeId = punnetTypeId;
        TargetPunnetTypeId = targetPunnetTypeId;
        PackingPunnetIds = packingPunnetIds;
        EventStream = (int)Yummy.Types.EventStream.Packing;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName) =>
        Envelope<PissuePunnetErasedEvent>.Create(this, orgCode, username, stationName);

    public int EventStream { get; private set; }
    public Guid Id { get; private set; }
    public DateTime PackDate { get; private set; }
    public int PunnetTypeId { get; private set; }
    public int? TargetPunnetTypeId { get; private set; }
    public Guid[] PackingPunnetIds { get; private set; }
}
