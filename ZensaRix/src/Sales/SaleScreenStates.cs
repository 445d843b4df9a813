/*
 * There are two sale screen states, and SaleSummary, being zero, is the default value.
 */
namespace ZensaRix.Sales
{
    public enum SaleScreenStates
    {
        SaleSummary,
        SingleSale
    }
}
