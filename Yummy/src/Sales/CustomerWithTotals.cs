/*
 * Rolls a season's sales up into one total row per customer. Both static builders keep only sales
 * dated inside the season and group them. For each group they sum net sales, charges, paid, owing
 * and unpriced trays, and take the latest payment date. They return the rows sorted by name, and
 * differ only in which customer a sale counts toward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Types;

namespace Yummy.Sales
{
    public class CustomerWithTotals
    {
        private int customerId;
        private string name;
        private int seasonYear;

        private decimal sales;
        private decimal charges;
        private decimal paid;
        private decimal owing;
        private int traysUnpriced;
        private DateTime? lastPaymentDate;

        /// <summary>
        /// Stores the totals as given; nothing is validated or recomputed.
        /// </summary>
        public CustomerWithTotals(int customerId, string name, int seasonYear,
            decimal sales,
            decimal charges,
            decimal paid,
            decimal owing,
            int traysUnpriced,
            DateTime? lastPaymentDate)
        {
            this.customerId = customerId;
            this.name = name;
            this.seasonYear = seasonYear;

            this.sales = sales;
            this.charges = charges;
            this.paid = paid;
            this.owing = owing;
            this.traysUnpriced = traysUnpriced;
            this.lastPaymentDate = lastPaymentDate;
        }

        public int CustomerId { get { return customerId; } } 
        public string Name { get { return name; } }
        public int SeasonYear { get { return seasonYear; } } 

        public decimal Sales { get { return sales; } } 
        public decimal Charges { get { return charges; } }
        public decimal Paid { get { return paid; } }
        public decimal Owing { get { return owing; } }
        public int TraysUnpriced { get { return traysUnpriced; } }
        public DateTime? LastPaymentDate { get { return lastPaymentDate; } }

        /// <summary>
        /// Groups by each sale's own CustomerId, naming the row from the group's first sale in
        /// input order. Empty or out-of-season input gives an empty array.
        /// </summary>
        public static CustomerWithTotals[] FromSeasonSalesMainCustomer(IEnumerable<Sale> sales, YummySeason season)
        {
            // Half-open range: a sale dated exactly on the next season's start date counts in the
            // next season, not this one.
            var seasonSales = sales.Where(s => s.SaleDate >= season.SeasonStartDate && s.SaleDate < season.GetNextSeason().SeasonStartDate);
            var results = new List<CustomerWithTotals>();

            foreach (var saleCustomer in seasonSales.GroupBy(s => s.CustomerId).Select(g => new { CustomerId = g.Key, CustomerName = g.First().CustomerName, Sales = g }))
            {
                var payments = saleCustomer.Sales.SelectMany(a => a.Payments);

                // Null when none of the group's sales has a payment; otherwise the latest payment
                // date across all of them.
                DateTime? paymentDate = payments.Count() > 0 ? payments.Max(a => a.PaymentDate) : null;

                CustomerWithTotals customerSales =
                    new CustomerWithTotals(
                        saleCustomer.CustomerId, saleCustomer.CustomerName,
                        season.SeasonStartDate.Year,
                        saleCustomer.Sales.Sum(a => a.SalesNet),
                        saleCustomer.Sales.Sum(a => a.Charges.Sum(ch => ch.Amount)),
                        saleCustomer.Sales.Sum(a => a.AmountPaid),
                        saleCustomer.Sales.Sum(a => a.AmountOwing),
                        saleCustomer.Sales.Sum(a => a.UnpricedTrays),
                        paymentDate);

                results.Add(customerSales);
            }

            // OrderBy is stable, so equal names keep the order their customers first appeared in
            // the input.
            return results.OrderBy(a => a.Name).ToArray();
        }

        /// <summary>
        /// Groups by delivery customer when one is set, else by the sale's customer. A sale for
        /// customer 5 delivered to 9 and a sale for customer 9 with no delivery customer are
        /// totalled together in group 9.
        /// </summary>
        public static CustomerWithTotals[] FromSeasonSalesEffectiveCustomer(IEnumerable<Sale> sales, YummySeason season)
        {
            var seasonSales = sales.Where(s => s.SaleDate >= season.SeasonStartDate && s.SaleDate < season.GetNextSeason().SeasonStartDate);
            var results = new List<CustomerWithTotals>();

            // The row name comes from the group's first sale only: its delivery customer name if
            // it has a delivery customer, else its customer name.
            foreach (var saleCustomer in seasonSales.GroupBy(s => s.DeliverToCustomer.GetValueOrDefault(s.CustomerId)).Select(g => new { CustomerId = g.Key, CustomerName = g.First().DeliverToCustomer.HasValue ? g.First().DeliveryCustomerName : g.First().CustomerName, Sales = g }))
            {
                var payments = saleCustomer.Sales.SelectMany(a => a.Payments);

                DateTime? paymentDate = payments.Count() > 0 ? payments.Max(a => a.PaymentDate) : null;

                CustomerWithTotals customerSales =
                    new CustomerWithTotals(
                        saleCustomer.CustomerId, saleCustomer.CustomerName,
                        season.SeasonStartDate.Year,
                        saleCustomer.Sales.Sum(a => a.SalesNet),
                        saleCustomer.Sales.Sum(a => a.Charges.Sum(ch => ch.Amount)),
                        saleCustomer.Sales.Sum(a => a.AmountPaid),
                        saleCustomer.Sales.Sum(a => a.AmountOwing),
                        saleCustomer.Sales.Sum(a => a.UnpricedTrays),
                        paymentDate);

                results.Add(customerSales);
            }

            return results.OrderBy(a => a.Name).ToArray();
        }
    }
}
