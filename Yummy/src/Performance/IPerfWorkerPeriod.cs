/*
 * A period-level worker that is itself a worker and also exposes the individual workers it groups.
 */
using System.Collections.Generic;

namespace Yummy.Performance
{
    public interface IPerfWorkerPeriod : IPerfWorker
    {
        IEnumerable<IPerfWorker> PerfWorkers { get; }
    }
}
