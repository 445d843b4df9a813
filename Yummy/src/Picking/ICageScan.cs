/*
 * One scan of a numbered cage at a given moment.
 */
using System;

namespace Yummy.Picking
{
    public interface ICageScan
    {
        int CageNumber { get; }
        DateTimeOffset ScannedAt { get; }
    }
}
