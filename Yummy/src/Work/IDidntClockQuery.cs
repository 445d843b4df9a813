using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Work
{
    /// <summary>
    /// Not Syncronous, just returns data for requests past date. And not including stuff after?
    /// </summary>
    public interface IDidntClockQuery
    {
        /// <summary>
        /// Returns the ids of workers who did not clock, for a day, location and division.
        /// </summary>
        Task<IEnumerable<int>> GetUnclockedIds(DateTime day,int locationId,string divisionCode);
    }
}
