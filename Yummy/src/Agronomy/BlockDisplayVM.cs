/*
 * Turns a Block into a selectable list row, filling its division code by matching the block's
 * cultivar against a supplied cultivar list. Only IsSelected raises a change notification, since
 * it is the one value the view can toggle after FromBlock has built the row.
 */
using System.Collections.Generic;
using System.Linq;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Agronomy;

public class BlockDisplayVM : BindableBase
{
    bool isSelected;
    public bool IsSelected
    {
        get { return isSelected; }
        set { isSelected = value; RaisePropertyChanged("IsSelected"); }
    }

    public int BlockId { get; init; }
    public int FieldNumber { get; private set; }
    public string BlockName { get; init; }

    public int? NumPlants { get; private set; }

    public int LocationId { get; private set; }

    public string DivisionCode { get; private set; }

    /// <summary>
    /// DivisionCode comes from the first cultivar whose CultivarGuid equals the block's. If no
    /// cultivar matches, or the list is empty, it is null. If two share the GUID, the one
    /// enumerated first wins.
    /// </summary>
    public static BlockDisplayVM FromBlock(Block fld, IEnumerable<Cultivar> cultivars)
    {
        BlockDisplayVM vm = new()
        {
            BlockId = fld.BlockId,
            BlockName = fld.DisplayName,
            FieldNumber = fld.FieldNumber,
            NumPlants = fld.PlantCount,
            IsSelected = false,
            LocationId = fld.LocationId,
            DivisionCode = cultivars.Where(c => c.CultivarGuid == fld.CultivarGuid).Select(c => c.DivisionCode).FirstOrDefault()
        };

        return vm;
    }

}
