/*
 * Gives lunch only to pickers whose clocked hours are above a floor of three standard deviations
 * below the group mean, so low outliers get none.
 */
using System.Linq;
using Yummy.Work;

namespace Yummy.Picking
{
    public static class PickAlg
    {
        public static void ApplyLunchToAllPickersExceptForBludgers(ITimesheetRecord[] pickers, float lunchTime)
        {
            // Average throws on an empty array.
            var avg = pickers.Average(a => a.HoursClocked);
            var SD = Types.YumAlg.StdDev(pickers.Select(a => a.HoursClocked));
            var lowerLimit = avg - SD*3;
            for (var i = 0; i < pickers.Length; i++)
            {
                if (pickers[i].HoursClocked > lowerLimit)
                {
                    pickers[i].SetLunch(lunchTime);
                }
            }
        }
    }
}
