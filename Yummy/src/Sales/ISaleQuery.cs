/*
 * Reads the sales of a season or those matching a search, counts a customer's sales, and maps a
 * sale Guid to its integer id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Sales
{
    public interface ISaleQuery
    {
        Task<IEnumerable<Sale>> GetSeasonAsync(YummySeason season);
        Task<IEnumerable<Sale>> SearchAsync(string searchString);
        Task<int> GetCustomerSaleCountAsync(int customerId);
        Task<ResultMessage<int>> GetSaleIdAsync(System.Guid saleGuid);

    }
}
