/*
 * Tray view model with a settable, nullable tray id and a settable LookHere flag.
 */
using Yummy.Employees;

namespace Yummy.Picking
{
    public interface IPickingTrayVM
    {
        int? TrayId { get; set; }
        bool LookHere { get; set; }

    }
}
