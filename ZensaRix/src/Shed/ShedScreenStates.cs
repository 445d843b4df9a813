/*
 * There are nine shed screen states numbered from zero, so ShedSummary is the default value.
 */
namespace ZensaRix.Shed
{
    public enum ShedScreenStates
    {
        ShedSummary,
        OpenSale,
        SingleSale,
        BuildPallet,
        FixPallet,
        Pallets,
        SinglePallet,
        ShedConfig,
        CentralShedConfig
    }
}
