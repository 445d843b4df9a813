/*
 * Reports punnet sales for one season as PunnetSaleDay records.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Sales
{
    public interface ISalesReportingQuery
    {
        Task<IEnumerable<PunnetSaleDay>> GetPunnetSalesAsync(YummySeason season);
    }
}
