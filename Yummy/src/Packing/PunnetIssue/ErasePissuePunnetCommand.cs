/*
 * A command to erase punnet issue entries for one pack date and punnet type, with an optional
 * target type. Envelop wraps it with org, user and station. Accept turns it into the erased event
 * with the same id, date and types, plus the ids of the removed entries.
 */
using Yummy.Types;

#pragma warning disable CS8618

namespace Yummy.Packing.PunnetIssue;

public class ErasePissuePunnetCommand : IYummyCommand
{
    public ErasePissuePunnetCommand(Guid id, DateTime packDate, int punnetTypeId, int? targetPunnetTypeId, int eventStream = (int)Yummy.Types.EventStream.Packing)
    {
        Id = id;
        PackDate = packDate;
        PunnetTypeId = punnetTypeId;
        TargetPunnetTypeId = targetPunnetTypeId;
        EventStream = (int)Yummy.Types.EventStream.Packing;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName) =>
        Envelope<ErasePissuePunnetCommand>.Create(this, orgCode, username, stationName);

    /// <summary>
    /// ToArray copies removedIds, so later changes to the source sequence do not reach the event.
    /// </summary>
    public PissuePunnetErasedEvent Accept(IEnumerable<Guid> removedIds) =>
        new PissuePunnetErasedEvent(Id, PackDate, PunnetTypeId, TargetPunnetTypeId, removedIds.ToArray());

    public int EventStream { get; private set; }
    public Guid Id { get; private set; }
    public DateTime PackDate { get; private set; }
    public int PunnetTypeId { get; private set; }
    public int? TargetPunnetTypeId { get; private set; }
}
