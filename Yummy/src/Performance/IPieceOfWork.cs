/*
 * A single piece of work, identified by its unit id and the time it was recorded.
 */
using System;

namespace Yummy.Performance
{
    public interface IPieceOfWork
    {
        DateTime RecordedAt { get; }
        int UnitId { get; }
    }
}
