using Yummy.Performance;

namespace ZensaRix.Performance
{
    /// <summary>The container a unit is paid by (Yummy.Performance.PayBy ids): the outer tray or the inner punnets.</summary>
    public enum ContainerPayBy { Tray = PayBy.OuterContainers, Punnets = PayBy.InnerContainers }

    /// <summary>The same container pay-by ids under the names the older picking report uses.</summary>
    public enum WorkerPayType { Outer = PayBy.OuterContainers, Inner = PayBy.InnerContainers }

    /// <summary>Pay-by ids beyond the container ones: Stem follows inner containers.</summary>
    public static class PayByType { public const int Stem = PayBy.InnerContainers + 1; }
}
