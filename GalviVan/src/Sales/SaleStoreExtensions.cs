/*
 * Adds sale-specific wrappers over SqliteDataStore, each passing SaleGuid and GrowerSaleId as the
 * two keys that identify a sale.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;
using GalviVan.DataStore;
using Yummy.Sales;

namespace GalviVan.Sales
{
	public static class SaleStoreExtensions
	{
		public static Task MergeSalesAsync(this SqliteDataStore store, IEnumerable<Sale> incomingSales)
		{
			// The keys are passed as selector lambdas so the store can read them from each
			// incoming sale.
			return store.MergeAsync<Sale>(incomingSales, a => a.SaleGuid, a => a.GrowerSaleId);
		}

		public static Task InsertSalesAsync(this SqliteDataStore store, IEnumerable<Sale> incomingSales)
		{
			return store.InsertManyAsync<Sale>(incomingSales, a => a.SaleGuid, a => a.GrowerSaleId);
		}

		public static Task InsertSaleAsync(this SqliteDataStore store, Sale incomingSale)
		{
			// The single-sale insert passes the key values directly rather than as selectors.
			return store.InsertAsync<Sale>(incomingSale, incomingSale.SaleGuid, incomingSale.GrowerSaleId);
		}
	}
}
