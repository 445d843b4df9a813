/*
 * Holds sales in a list alongside a loaded customer set, and stamps each stored sale with its
 * customer and delivery-customer names as it goes in. AddOrUpdate looks for an existing sale by
 * SaleGuid first and then by GrowerSaleId, removes it and appends the incoming sale. Merge and
 * ReplaceAll send sales through the same naming step. Load customers before sales, because names
 * are resolved only when a sale is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.List;
using Yummy.Sales;
using Yummy.Types;

namespace GalviVan.Sales
{
	/// <summary>
	/// Keeps the sales model straight forward, you can only load 1 customer set, and then
	/// sales are applied to those sales,use a new one or clear in between, this just keeps things
	/// really strait forward.
	/// </summary>
    public class MemorySaleStore
    {
		/// <summary>
		/// Kept in insertion order, so an updated sale moves to the end.
		/// </summary>
		private readonly List<Sale> allsales;
		private IEnumerable<Customer> customers;

        public MemorySaleStore()
        {
			allsales = new List<Sale>();
			customers = new List<Customer>();
		}

		public bool GotCustomers
		{
			get
			{
				return customers.Count() > 0;
			}
		}

        public void LoadCustomers(IEnumerable<Customer> customers)
        {
			// Replaces the customer set rather than adding to it, and sales already stored keep
			// the names they were given earlier.
			this.customers = customers;
        }

		public IEnumerable<Sale> GetAll()
		{
			return allsales.ToArray();
		}

		public Sale Get(int key)
		{
			return allsales.FirstOrDefault(a => a.GrowerSaleId == key);
		}

		public Sale Get(Guid key)
		{
			return allsales.FirstOrDefault(a => a.SaleGuid.HasValue && a.SaleGuid.Value == key);
		}

		public void AddOrUpdate(Sale sale)
		{
			Sale existing = null;
			if (sale.SaleGuid.HasValue)
			{
				existing = allsales.Where(b => b.SaleGuid.HasValue).FirstOrDefault(a => a.SaleGuid.Value == sale.SaleGuid.Value);
			}

			if(existing == null)
			{
				// Reached when the sale has no guid or no stored sale shares its guid, so a match
				// on GrowerSaleId alone still replaces the stored sale.
				existing = allsales.FirstOrDefault(a => a.GrowerSaleId == sale.GrowerSaleId);
			}

			if(existing != null)
			{
				allsales.Remove(existing);
			}

			//find customer name
			var cn = customers.Where(c => c.CustomerId == sale.CustomerId).Select(c => c.Name).FirstOrDefault();
			// FirstOrDefault yields null when no customer matches, and that null is passed to the
			// sale as its name.
			sale.ApplyCustomerName(cn);

			var dcn = customers.Where(c => c.CustomerId == sale.DeliverToCustomer).Select(c => c.Name).FirstOrDefault();
			sale.ApplyDeliveryCustomerName(dcn);


			allsales.Add(sale);
		}

		public void Delete(Guid guid)
		{
			// The nullable comparison means a sale with no SaleGuid never matches the given guid.
			var sale = allsales.FirstOrDefault(a => a.SaleGuid == guid);
			if(sale == null)
			{
				throw new Exception("Can't find the memory sale to delete");
			}

			Console.Write("removing memory sale {0}, {1}", sale.GrowerSaleId, guid);
			allsales.Remove(sale);
		}

		public void Delete(int saleId)
		{
			var sale = allsales.FirstOrDefault(a => a.GrowerSaleId == saleId);
			if (sale == null)
			{
				throw new Exception("Can't find the memory sale to delete");
			}

			Console.Write("removing memory sale {0}, {1}", sale.GrowerSaleId, sale.SaleGuid);
			allsales.Remove(sale);
		}

		public void ReplaceAll(IEnumerable<Sale> newSales)
		{
			allsales.Clear();
			allsales.AddRange(newSales);
			foreach (var s in allsales)
			{
				//find customer name
				var cn = customers.Where(c => c.CustomerId == s.CustomerId).Select(c => c.Name).FirstOrDefault();
				s.ApplyCustomerName(cn);

				//also set del to name
				var dcn = customers.Where(c => c.CustomerId == s.DeliverToCustomer).Select(c => c.Name).FirstOrDefault();
				s.ApplyDeliveryCustomerName(dcn);
			}
		}

		public void Merge(IEnumerable<Sale> incoming)
		{
			var allIncoming = incoming.ToArray();
			foreach (var item in allIncoming)
			{
				AddOrUpdate(item);
			}
		}

		public IEnumerable<Sale> GetSeason(YummySeason season)
		{
			// The upper bound is the next season's start and is excluded, so a sale dated exactly
			// on it falls in the next season.
			var nextSeasonDate = season.GetNextSeason().SeasonStartDate;
			return allsales.Where(s => s.SaleDate >= season.SeasonStartDate && s.SaleDate < nextSeasonDate).ToArray();
		}

		public IEnumerable<Sale> Search(string searchString)
		{
			int searchNumber;
			if (string.IsNullOrWhiteSpace(searchString))
			{
				return new List<Sale>();
			}

			// A numeric string that matches a GrowerSaleId returns only that sale. If none
			// matches, the search falls through to the text search, so searching for 123 can still
			// find a purchase order containing 123.
			if (int.TryParse(searchString, out searchNumber))
			{
				var res = allsales.FirstOrDefault(a => a.GrowerSaleId == searchNumber);
				if (res != null)
				{
					return new List<Sale> { res };
				}
			}

			// String.Contains here is ordinal and case-sensitive.
			return allsales.Where(s => (s.PurchaseOrder != null && s.PurchaseOrder.Contains(searchString)) || (s.Comment != null && s.Comment.Contains(searchString))).ToArray();
		}
	}
}
