/*
 * Picking view model that also offers the list of warning types.
 */
using System.Collections.Generic;
using Yummy.Agronomy;
using Yummy.Employees;

namespace Yummy.Picking
{
    public interface ISimplePickingVM: IPickingVM
    {
        IEnumerable<Yummy.List.WarningType> WarningTypes { get; }
    }
}
