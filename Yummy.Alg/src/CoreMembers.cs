// Members 005 reads from core (009) types that the core types do not hold. Written as C# extension
// members so that the core files stay as they are.
using Yummy.Financial;

namespace Yummy.Financial
{
    public static class BasicCostGroupMembers
    {
        extension(BasicCostGroup group)
        {
            /// <summary>The summed cost of the group's lines.</summary>
            public decimal Total => group.Costs.Sum(a => a.Cost);
        }
    }
}

namespace Yummy.List
{
    public static class PunnetTypeMembers
    {
        extension(PunnetType punnetType)
        {
            /// <summary>
            /// The punnet type ids reported together with this one as mega (bulk) trays. PunnetType
            /// and the data it is read from carry no report group, so it is empty and no tray counts
            /// as mega.
            /// </summary>
            public int[] ReportGroup => [];
        }
    }
}
