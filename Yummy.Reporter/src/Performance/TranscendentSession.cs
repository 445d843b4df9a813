/*
 * Bundles a division, location and activity with a sequence of pay rate records; record equality
 * compares PayRateRecords by reference, not by its items.
 */
using System.Collections.Generic;

namespace Yummy.Performance;

public record TranscendentSession(
    string DivisionCode,
    string DivisionName,
    int LocationId,
    string LocationName,
    int ActivityId,
    string ActivityName,
    IEnumerable<FullPayRateRecord> PayRateRecords);
