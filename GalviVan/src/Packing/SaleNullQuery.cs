/*
 * Stands in for a sales query that never contacts a server, answering from sales generated in
 * memory. Each call builds a fresh set of 60 sales with new Guids and the current time, so Guids
 * from one call do not carry over to the next. Lookup by id always yields null, full sales are
 * always empty, and two methods throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Sales;
using Yummy.Types;


namespace GalviVan.Packing
{
    public class SaleNullQuery : ISaleQuery
    {
        public SaleNullQuery()
        {
        }

        public Task<Sale> GetAsync(Guid saleId)
        {
            // Null for every id, even one taken from a generated sale.
            return Task.FromResult<Sale>(null);
        }

        public Task<IEnumerable<Sale>> SearchAsync(string numberString)
        {
            // Substring match on the sale number: "85" matches 850 to 859 and 885, and an empty
            // string matches all 60.
            var result = createTestSales().Where(p => p.GrowerSaleId.ToString().Contains(numberString)).ToArray();
            return Task.FromResult(result.AsEnumerable());
        }

        public Task<IEnumerable<Sale>> GetCurrentAsync(DateTimeOffset startDate)
        {
            // The start date is ignored; every generated sale is returned.
            return Task.FromResult(createTestSales().AsEnumerable());
        }

        public Task<IEnumerable<Sale>> GetSeasonAsync(Yummy.Types.YummySeason season)
        {
            return Task.FromResult(createTestSales().AsEnumerable());
        }

        public Task<IEnumerable<Sale>> GetFullSalesAsync(YummySeason season)
        {
            return Task.FromResult(new List<Sale>() as IEnumerable<Sale>);
        }

        public List<Sale> createTestSales()
        {
            var result = new List<Sale>();
            // Numbers run from 830 to 889 inclusive, giving 60 sales, and each number is also used
            // in the "ref " text.
            for(int i = 830; i < 890; i++)
            {
                var sale = new Sale(
                    "yummyfarm",
                    i,
                    Guid.NewGuid(),
                    DateTime.Now,
                    DateTime.Now,
                    "Devo",
                    "Devo",
                    1,
                    12,
                    "po 4444",
                    DateTime.Now.AddDays(1),
                    null,
                    "ref " + i,
                    new Yummy.Packing.Pallet[] { },
                    null,
                    DateTime.Today.AddDays(2),
                    null, null,
                    null,null,
                    new SaleCharge[0],
                    null, null,
                    null,
                    new SalePayment[0],
                    null);
                result.Add(sale);
            }
            return result;
        }

        public Task<ResultMessage<int>> GetSaleIdAsync(Guid saleGuid)
        {
            throw new NotImplementedException();
        }

        public Task<int> GetCustomerSaleCountAsync(int customerId)
        {
            throw new NotImplementedException();
        }
    }
}
