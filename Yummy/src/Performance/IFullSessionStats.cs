/*
 * Adds a per-contractor breakdown of sessions to a session's own statistics.
 */
using System.Collections.Generic;

namespace Yummy.Performance
{
    public interface IFullSessionStats : ISessionStats
    {
        IEnumerable<ISessionStats> ContractorSessions { get; }
    }
}
