/*
 * Picking view model that also tracks individual trays and a count of scanned trays.
 */
using System.Collections.Generic;

namespace Yummy.Picking
{
    public interface ITraceablePickingVM: IPickingVM
    {
        IEnumerable<IPickingTrayVM> Trays { get; }

        int ScannedTrays { get; }
    }
}
