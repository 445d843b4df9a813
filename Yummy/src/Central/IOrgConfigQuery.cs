/*
 * Declares lookups of the GST rate, the super rate and the OrgConfig for a given date.
 */
using System;
using System.Threading.Tasks;

namespace Yummy.Central;

public interface IOrgConfigQuery
{
    Task<decimal> GetGSTRateAsync(DateTime asOfDate);
    Task<OrgConfig> GetCurrentConfig(DateTime asOfDate);
    Task<decimal> GetSuperRateAsync(DateTime asOfDate);
}
