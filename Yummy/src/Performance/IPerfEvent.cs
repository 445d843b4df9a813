/*
 * A recorded performance event with its record id, time, unit name and the quantities measured for
 * it, one per variant.
 */
using System;
using System.Collections.Generic;

namespace Yummy.Performance
{
    public interface IPerfEvent
    {
        int RecordId { get; }
        DateTime RecordedAt { get; }

        string UnitName { get; } // aka Activity Measure Type
        IEnumerable<Yummy.Performance.QuantityVariant> Quantities { get; }
    }
}
