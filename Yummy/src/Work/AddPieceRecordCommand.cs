/*
 * Holds the data for one piece record. Accept turns it into the matching added event, and Envelop
 * wraps it with organization, user and station metadata.
 */
using Yummy.Types;

namespace Yummy.Work;

public record AddPieceRecordCommand(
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
    int? CellId) : IYummyCommand
{
    /// <summary>
    /// Each call makes a new Guid for the event's Id and drops the command's own Id. All other
    /// fields are copied in order.
    /// </summary>
    public PieceRecordAddedEvent Accept()
        => new(Guid.NewGuid(), RecordGuid, SessionGuid, RecordedAt, EmployeeId, ActivityId, LocationId, StationName,
            UnitName, Quantity, BlockId, RowId, CellId);

    public IEnvelope Envelop(string orgCode, string username, string stationName)
        => Envelope<AddPieceRecordCommand>.Create(this, orgCode, username, stationName);
}
