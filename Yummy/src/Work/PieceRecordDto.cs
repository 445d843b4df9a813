/*
 * Flattens a PieceworkBatch into one PieceRecordDto per record, copying batch-level fields (batch
 * id as session, start time, activity, location, station, unit) onto each record.
 */
using System;
using System.Collections.Generic;

namespace Yummy.Work;

/// <summary>
///     DTO for piece-work records.
///     Assembled from the existing <see cref="PieceworkBatch.Records" /> shape.
/// </summary>
public record PieceRecordDto(
    int RecordId,
    Guid RecordGuid,
    Guid? SessionGuid,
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
    DateTimeOffset? ModifiedAt,
    int? PayslipId)
{
    /// <summary>
    /// Each DTO gets RecordId -1, a new random RecordGuid, and null block, row and cell, and a null
    /// LocationId becomes 1, so converting the same batch twice yields different RecordGuids.
    /// </summary>
    public static IEnumerable<PieceRecordDto> FromOldBatch(PieceworkBatch b)
    {
        // The list is filled eagerly, so the Guids are fixed once returned, and a batch with no
        // records yields an empty sequence.
        var list = new List<PieceRecordDto>();
        foreach (var r in b.Records)
            list.Add(new PieceRecordDto(
                -1, // RecordId
                Guid.NewGuid(),
                b.BatchId, // SessionGuid
                b.StartedAt, // RecordedAt
                r.EmployeeId,
                b.ActivityId,
                b.LocationId ?? 1,
                b.StationName,
                b.Unit,
                r.Quantity,
                null, null, null,
                r.ModifiedAt,
                r.PayslipId));
        return list;
    }
}
