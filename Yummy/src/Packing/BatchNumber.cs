/*
 * Holds one packing batch's identity, origin, pack site and display code. A batch starts with a
 * Guid and may have no integer Id. SetNumber assigns that Id once, later, and uses it to fill a
 * missing display code. Other than StartTime, which ChangeStartTime can replace, every property is
 * set only in the constructor.
 */
using System;

namespace Yummy.Packing;

public class BatchNumber
{
    public BatchNumber(int? id, Guid batchNumberGuid, DateTime startTime, string divisionCode, int? sourceLocationId, int? contractGrowerId, Guid? cultivarId, int packLocationId, string displayCode, string notes, DateTimeOffset created, string stationName)
    {
        Id = id;
        BatchNumberGuid = batchNumberGuid;
        StartTime = startTime;
        DivisionCode = divisionCode;
        SourceLocationId = sourceLocationId;
        ContractGrowerId = contractGrowerId;
        CultivarId = cultivarId;
        PackLocationId = packLocationId;
        DisplayCode = displayCode;
        Notes = notes;
        Created = created;
        StationName = stationName;
    }

    public int? Id { get; private set; }
    public Guid BatchNumberGuid { get; private set; }
    public DateTime StartTime { get; private set; }
    public string DivisionCode { get; private set; }
    public int? SourceLocationId { get; private set; }
    public int? ContractGrowerId { get; private set; }
    public Guid? CultivarId { get; private set; }
    public int PackLocationId { get; private set; }
    public string DisplayCode { get; private set; }
    public string Notes { get; private set; }
    public DateTimeOffset Created { get; private set; }
    public string StationName { get; private set; }

    public void ChangeStartTime(DateTime startTime)
    {
        StartTime = startTime;
    }

    /// <summary>
    /// Assigns the number only while Id is unset, so any later call is ignored. For example,
    /// SetNumber(17) on a batch with no display code sets Id to 17 and DisplayCode to "B#17". A
    /// non-empty display code is kept as it is.
    /// </summary>
    public void SetNumber(int batchNumber)
    {
        if (Id.HasValue) return;
        Id = batchNumber;
        if (string.IsNullOrEmpty(DisplayCode))
            DisplayCode = $"B#{batchNumber}";
    }
}
