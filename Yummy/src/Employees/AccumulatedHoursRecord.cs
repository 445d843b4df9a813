using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Yummy.Employees;

/// <summary>
/// Represents the result of accumulated hours calculation
/// </summary>
public record AccumulatedHoursRecord(
    int EmployeeId,
    string EmployeeName, 
    string Employer,
    DateTime StartDate,
    DateTime LastWorked,
    DateTime FirstPayPeriod,
    int DaysEmployed,
    int CurrentAccumulatedDays,
    DateTime CurrentWindowStart,
    DateTime AsOfDate,
    decimal ToilHoursAccrued,
    decimal AccumulatedHours,
    decimal AccumulatedHours2_Payslips,
    decimal PeriodProgress,
    decimal TrackingFactor);
