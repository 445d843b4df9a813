/*
 * Keeps sales keyed by GrowerSaleId and timed by SaleDate, and searches them by id, purchase order
 * or comment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Sales;

namespace GalviVan.DataStore
{
    public class SaleMemoryStore : RegularMemoryStore<Sale, int>
    {
        public SaleMemoryStore(TimeSpan keepWindow) : base(
            a => a.GrowerSaleId, 
            a => a.SaleDate,
            keepWindow)
        {
        }

        public IEnumerable<Sale> Search(string searchString)
        {
            if (string.IsNullOrWhiteSpace(searchString))
            {
                return [];
            }

            int searchNumber;
            // An exact id hit returns only that sale. Any other input, including numeric text with
            // no such id, falls through to text matching.
            if (int.TryParse(searchString, out searchNumber))
            {
                var match = allthings.FirstOrDefault(a => a.GrowerSaleId == searchNumber);
                if (match is not null)
                {
                    return [match];
                }
            }

            // && binds tighter than ||, so a sale matches when either its non-null PurchaseOrder
            // or its non-null Comment contains the text. string.Contains here is case-sensitive.
            return allthings.Where(a => a.PurchaseOrder is not null && a.PurchaseOrder.Contains(searchString) || a.Comment is not null && a.Comment.Contains(searchString)).ToArray();
        }

    }
}
