using System;

namespace Yummy.Types
{
    /// <summary>
    /// Should I combine Start & From interfaces?
    /// </summary>
    public interface IDateRange
    {
        /// <summary>
        /// StartDate/EndDate and From/To are two sets of names for bounds that implementations
        /// provide side by side.
        /// </summary>
        DateTime StartDate { get; }
        DateTime EndDate { get; }

        DateTime From { get; }
        DateTime To { get; }
    }
}
