/*
 * Positional record pairing division, location and activity codes or names with a sequence of
 * IPerfWorker entries.
 */
using System.Collections.Generic;

namespace Yummy.Performance;

public record TimelessHighLevelSession(
    string DivisionCode,
    string DivisionName,
    int LocationId,
    string LocationName,
    int ActivityId,
    string ActivityName,
    IEnumerable<IPerfWorker> PerfWorkers
);
