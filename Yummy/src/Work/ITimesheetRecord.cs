/*
 * Timesheet entry giving the work date, hours clocked and lunch time, with SetLunch to change the
 * lunch time. HoursClocked is a double while LunchTime and SetLunch use float.
 */
using System;

namespace Yummy.Work
{
    /// <summary>
    /// <see cref="WorkDetails.LunchTime"/>, <see cref="WorkDetails.HoursClocked"/>,
    /// <see cref="WorkDetails.WorkDate"/>
    /// </summary>
    public interface ITimesheetRecord
    {
        #region Required by IPayslipRun
        #endregion

        #region Debug
        DateTime WorkDate { get; }
        double HoursClocked { get; }
        float LunchTime { get; }
        void SetLunch(float lunchTime);
        #endregion

    }
}
