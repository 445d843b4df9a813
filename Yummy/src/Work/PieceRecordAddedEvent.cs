/*
 * Event for an added piece record. AddPieceRecordCommand.Accept builds it without passing
 * EventStream, so events from that path get the default of 5.
 */
using Yummy.Types;

namespace Yummy.Work;

public record PieceRecordAddedEvent(
    Guid Id,
    Guid RecordGuid,
    Guid SessionGuid,
    DateTimeOffset RecordedAt,
    int EmployeeId,
    int ActivityId,
    int LocationId,
    string StationName,
    string UnitName,
    decimal Quantity,
    int? BlockId,
    int? RowId,
    int? CellId,
    int EventStream = 5) : IYummyEvent
{
    /// <summary>
    /// Wraps the event the same way the command's Envelop wraps the command.
    /// </summary>
    public IEnvelope Envelop(string orgCode, string username, string stationName)
        => Envelope<PieceRecordAddedEvent>.Create(this, orgCode, username, stationName);
}
