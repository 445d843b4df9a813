/*
 * A collection of records grouped under the date it belongs to.
 */
using System;

namespace Yummy.Types
{
    public interface IDateGroupedRecordsCollection
    {
        DateTime BelongsToDate { get;  }
    }
}
