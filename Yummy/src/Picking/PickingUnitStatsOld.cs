/*
 * Pays a unit either per kg or per tray, with protobuf-net serializing every public property
 * implicitly. TogglePayBy flips the basis and keeps the total cost by dividing it by the new
 * quantity, without rounding.
 */
using ProtoBuf;

namespace Yummy.Picking;

[ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
public class PickingUnitStatsOld
{
    private PickingUnitStatsOld() { }

    public PickingUnitStatsOld(int unitId, string unitName, decimal kgsPicked, decimal traysPicked, bool payByTray, decimal? rate)
    {
        UnitId = unitId;
        UnitName = unitName;
        KgsPicked = kgsPicked;
        TraysPicked = traysPicked;
        PayByTray = payByTray;
        Rate = rate;
    }

    public int UnitId { get; private set; }
    public string UnitName { get; private set; }
    public decimal KgsPicked { get; private set; }
    public decimal TraysPicked { get; private set; }
    public bool PayByTray { get; private set; }
    public decimal? Rate { get; private set; }

    public void TogglePayBy()
    {
        decimal? cost = (PayByTray ? TraysPicked : KgsPicked) * Rate;
        PayByTray = !PayByTray;
        // 10 trays at 3.00 cost 30, and switching to 60 kg gives 0.50. If either count is zero,
        // the rate becomes null.
        decimal? newRate = TraysPicked == 0 || KgsPicked == 0 ? null : cost / (PayByTray ? TraysPicked : KgsPicked);
        Rate = newRate;
    }
}
