/*
 * Base picking view model exposing the tray definitions, cultivars, employees and blocks to choose
 * from, plus the block currently selected.
 */
using System.Collections.Generic;
using Yummy.Agronomy;
using Yummy.Employees;
using Yummy.List;
using Yummy.Picking;
using Yummy.Types;

namespace Yummy.Picking
{
    public interface IPickingVM
    {
        IEnumerable<TrayDefinition> Definitions { get; }
        IEnumerable<Cultivar> Cultivars { get; }
        IEnumerable<EmployeeSummary> Employees { get; }
        IEnumerable<Block> Blocks { get; }
        Block SelectedBlock { get; }
    }
}
