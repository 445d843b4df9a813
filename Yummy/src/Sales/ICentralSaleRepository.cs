/*
 * Sale access against the central store: get a sale by id, search by number text, read a sale's
 * history, get all or incoming sales, and post a sale.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Yummy.Sales
{
    public interface ICentralSaleRepository
    {
        Task<Sale> GetAsync(int id);
        Task<IEnumerable<Sale>> SearchAsync(string numberString);
        Task<IEnumerable<Sale>> GetHistoryAsync(int saleId);
        Task<IEnumerable<Sale>> GetAllAsync();
        Task<IEnumerable<Sale>> GetIncoming();
        Task PostToCentralCommandAsync(Sale sale);
    }
}
