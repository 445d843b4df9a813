/*
 * Holds one planting entry: who planted (employee, creator, station), where (field and optional
 * row), how many plants, and optional timesheet, box, cultivar, runner grower and rate details.
 * The constructor sets every value, and the properties have private setters, so code outside the
 * class cannot change an entry after it is built.
 */
using System;

namespace Yummy.Work.Planting;

public class PlantingRecord
{
    /// <summary>
    /// ratePerPlant is the only optional parameter; callers that omit it get null, so RatePerPlant
    /// is null rather than zero.
    /// </summary>
    public PlantingRecord(
           Guid guid
         , int?  timesheetId
         , int   employeeId
         , int    fieldNumber
         , int?   rowNumber
         , int    plantCount
         , int?   boxSequence
         , int?   cultivarId
         , int?   runnerGrowerId
         , string creator
         , string stationName
         , DateTimeOffset createdAt
         , DateTimeOffset? modifiedAt
         , decimal? ratePerPlant = default
        )
    {
        Guid = guid;
        TimesheetId = timesheetId;
        EmployeeId = employeeId;
        FieldNumber = fieldNumber;
        RowNumber = rowNumber;
        PlantCount = plantCount;
        BoxSequence = boxSequence;
        CultivarId = cultivarId;
        RunnerGrowerId = runnerGrowerId;
        Creator = creator;
        StationName = stationName;
        CreatedAt = createdAt;
        ModifiedAt = modifiedAt;
        RatePerPlant = ratePerPlant;
    }
    public Guid Guid { get; private set; }
    public int? TimesheetId { get; private set; }
    public int EmployeeId { get; private set; }
    public int FieldNumber { get; private set; }
    public int? RowNumber { get; private set; }
    public int PlantCount { get; private set; }
    public int? BoxSequence { get; private set; }
    public int? CultivarId { get; private set; }
    public int? RunnerGrowerId { get; private set; }
    public string Creator { get; private set; }
    public string StationName { get; private set; }
    public DateTimeOffset CreatedAt { get; private set; }
    public DateTimeOffset? ModifiedAt { get; private set; }
    public decimal? RatePerPlant { get; private set; }
}
