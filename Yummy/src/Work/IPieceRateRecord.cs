/*
 * Internal piece-rate record for one employee, with times, approval and unit quantities. StartTime
 * is a DateTimeOffset but FinishTime is a plain DateTime.
 */
using System;

namespace Yummy.Work
{
    internal interface IPieceRateRecord
    {
        DateTimeOffset StartTime { get; }
        DateTime FinishTime { get; }
        int EmployeeId { get; }
        bool IsApproved { get; }
        (int, string, decimal) UnitQuantities { get; }
    }
}
