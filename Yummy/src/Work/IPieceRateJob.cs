/*
 * Internal view of a piece-rate job: work date, activity, approval flag and unit rates as one
 * tuple.
 */
using System;

namespace Yummy.Work
{
    internal interface IPieceRateJob
    {
        DateTime WorkDate { get; }
        int ActivityId { get; }
        bool IsApproved { get; }
        (int, string, decimal) UnitRates { get; }
    }
}
