/*
 * A picked item that may carry a batch unit number and a cage, and reports its fields, net weight
 * and tray count.
 */
using System;
using System.Collections.Generic;

namespace Yummy.Picking
{
    public interface IBatchUnitNumberSource
    {
        DateTimeOffset PickedAt { get; }
        int? BatchUnitNumber { get; }
        int? Cage { get; }
        IEnumerable<int> GetFields();
        float GetNetWeight();
        int GetTrayCount();
    }
}
