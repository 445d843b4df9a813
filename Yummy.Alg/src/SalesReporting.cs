/*
 * Turns sales data into weekly reports. Daily punnet sales are grouped into season weeks, then
 * into a per-week matrix whose arrays line up with a given punnet type list, and a standard-tray
 * equivalent is computed from that matrix. Sales are also cut into weeks by date, first to split
 * their pallet trays into usable, report-group and second-grade packout, and then to total their
 * charges by type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Yummy.List;
using Yummy.Packing;
using Yummy.Sales;
using Yummy.Types;

namespace Yummy.Alg
{
    public static partial class SalesReporting
    {
        public static bool IsSecondGrade(PalletTray tray, FSharpOption<PunnetType> pun)
        {
            // A null option is F# None, so for an unknown punnet type the grade string is the only
            // test.
            bool e = pun != null && pun.Value.IsSeconds;
            return string.Equals(tray.Grade, "Seconds") || e;
        }

        public static bool IsFirstGrade(PalletTray tray, FSharpOption<PunnetType> pun)
        {
            // First grade needs a tray not graded Seconds and a known, non-seconds punnet type
            // whose weight is 250.
            bool e = pun != null && pun.Value.Weight == 250;
            return !IsSecondGrade(tray, pun) && e;
        }

        internal static YummyWeek calculateWeekGen(YummySeason season, int no)
        {
            // Day n is the date n days after SeasonStartDate, mapped to its week by
            // YummyWeek.FromDate.
            return YummyWeek.FromDate(season.SeasonStartDate.AddDays((double)no));
        }

        public static IEnumerable<PunnetSaleWeek> PunnetSaleDaysToWeeks(IEnumerable<PunnetSaleDay> saleDays, YummySeason season)
        {
            // Rows that share a week and a punnet type id are merged by summing trays sold,
            // unpriced trays and sales. The query is lazy and runs only when enumerated.
            return saleDays
                .GroupBy(x => Tuple.Create(calculateWeekGen(season, x.Day), x.PunnetTypeId))
                .Select(x => new PunnetSaleWeek(x.Key.Item1, x.Key.Item2, x.Sum(d => d.TraysSold), x.Sum(d => d.UnpricedTrays), x.Sum(d => d.Sales)));
        }

        public static IEnumerable<PunnetSaleWeekMatrix> PunnetSaleWeeksToMatrix(IEnumerable<PunnetSaleWeek> saleWeeks, PunnetType[] punnetTypes)
        {
            // Each array is index-aligned with punnetTypes. A type with no sales that week gets 0,
            // and sale weeks for types not in punnetTypes are left out of the arrays.
            return saleWeeks
                .GroupBy(x => x.Week)
                .Select(x => new PunnetSaleWeekMatrix(x.Key, punnetTypes,
                    punnetTypes.Select(p => x.Where(w => w.PunnetTypeId == p.PunnetTypeId).Sum(w => w.TraysSold)).ToArray(),
                    punnetTypes.Select(p => x.Where(w => w.PunnetTypeId == p.PunnetTypeId).Sum(w => w.UnpricedTrays)).ToArray(),
                    punnetTypes.Select(p => x.Where(w => w.PunnetTypeId == p.PunnetTypeId).Sum(w => w.Sales)).ToArray()));
        }

        public static decimal CalculateStandardTrays(PunnetSaleWeekMatrix pswm, int standardPunnetCount, int standardPunnetGrams)
        {
            // Each count is scaled by standard grams over punnet weight, then divided by
            // standardPunnetCount. With 24 trays of 500 g, 250 standard grams and a count of 12,
            // the result is 24 × 0.5 / 12 = 1. A zero weight or zero count throws
            // DivideByZeroException.
            decimal calcStandard(decimal total, PunnetType pt, int count) =>
                total + ((decimal)count * (((decimal)standardPunnetGrams / (decimal)pt.Weight) / (decimal)standardPunnetCount));

            PunnetType[] punnetTypes = pswm.PunnetTypes;
            int[] traysSold = pswm.TraysSold;
            if (punnetTypes.Length != traysSold.Length)
                throw new ArgumentException("The arrays have different lengths.");

            decimal result = 0M;
            for (int i = 0; i < punnetTypes.Length; i++)
            {
                result = calcStandard(result, punnetTypes[i], traysSold[i]);
            }
            return result;
        }

        public static IEnumerable<Sale> findSalesInWeek(IEnumerable<Sale> sales, YummyWeek week)
        {
            // The range is half-open, so a sale dated at the next week's start belongs to the next
            // week.
            return sales.Where(s => s.SaleDate >= week.Date && s.SaleDate < week.GetNextWeek().Date);
        }

        public static Tuple<YummyWeek, IEnumerable<PalletTray>, IEnumerable<PalletTray>, IEnumerable<PalletTray>>[] BreakPackoutWeekly(IEnumerable<Sale> sales, YummyWeek[] weeks, PunnetType[] punnetTypes)
        {
            if (weeks == null) throw new ArgumentNullException("array");

            Tuple<YummyWeek, IEnumerable<PalletTray>, IEnumerable<PalletTray>, IEnumerable<PalletTray>> breakdown(YummyWeek w)
            {
                IEnumerable<Sale> thisWeek = findSalesInWeek(sales, w);

                int[] fetchMegaPTs(PunnetType pun)
                {
                    // The ReportGroup comes from the entry in punnetTypes with the same id, or is
                    // empty when no entry matches.
                    PunnetType p = punnetTypes.FirstOrDefault(x => x.PunnetTypeId == pun.PunnetTypeId);
                    return p != null ? p.ReportGroup : new int[0];
                }

                bool isMegaPT(PunnetType pun)
                {
                    // True when the type's own id appears in its ReportGroup.
                    int x = pun.PunnetTypeId;
                    int[] megaPTArray = fetchMegaPTs(pun);
                    bool t = false;
                    int i = 0;
                    while (!t && i < megaPTArray.Length)
                    {
                        t = (x == megaPTArray[i]);
                        i = i + 1;
                    }
                    return t;
                }

                bool hasPunnetType(PalletTray t, PunnetType p) => p.PunnetTypeId == t.PunnetTypeId;
                // First throws InvalidOperationException when a tray's punnet type id is not in
                // punnetTypes, which affects usable and report-group packout. The seconds test
                // uses tryFindPunnetType instead and falls back to the grade string.
                PunnetType findPunnetTypeForTray(PunnetType[] punnets, PalletTray t) => punnets.First(p => hasPunnetType(t, p));

                FSharpOption<PunnetType> tryFindPunnetType(PalletTray t)
                {
                    PunnetType p = punnetTypes.FirstOrDefault(x => hasPunnetType(t, x));
                    return p == null ? FSharpOption<PunnetType>.None : FSharpOption<PunnetType>.Some(p);
                }

                bool isSeconds(PalletTray x) => IsSecondGrade(x, tryFindPunnetType(x));

                // Usable packout excludes both report-group and second-grade trays, while a single
                // tray can appear in both the report-group and the seconds sequences.
                IEnumerable<PalletTray> usablePackout =
                    thisWeek.SelectMany(s => s.Pallets)
                            .SelectMany(p => p.Trays)
                            .Where(t => !isMegaPT(findPunnetTypeForTray(punnetTypes, t)) && !isSeconds(t));

                IEnumerable<PalletTray> megaPackout =
                    thisWeek.SelectMany(s => s.Pallets)
                            .SelectMany(p => p.Trays)
                            .Where(t => isMegaPT(findPunnetTypeForTray(punnetTypes, t)));

                IEnumerable<PalletTray> secondPackout =
                    thisWeek.SelectMany(s => s.Pallets)
                            .SelectMany(p => p.Trays)
                            .Where(t => IsSecondGrade(t, tryFindPunnetType(t)));

                // The three sequences are lazy, so the week's sales are filtered again each time
                // one of them is enumerated.
                return new Tuple<YummyWeek, IEnumerable<PalletTray>, IEnumerable<PalletTray>, IEnumerable<PalletTray>>(w, usablePackout, megaPackout, secondPackout);
            }

            return weeks.Select(breakdown).ToArray();
        }

        public static Tuple<YummyWeek, decimal, decimal, decimal>[] CalculateWeeklyCharges(IEnumerable<Sale> sales, YummyWeek[] weeks)
        {
            if (weeks == null) throw new ArgumentNullException("array");

            Tuple<YummyWeek, decimal, decimal, decimal> calculate(YummyWeek w)
            {
                IEnumerable<Sale> thisWeek = findSalesInWeek(sales, w);
                bool isInvestorPayment(SaleCharge charge) => (charge.ChargeTypeId == 1);
                bool isCommission(SaleCharge charge) => (charge.ChargeTypeId == 2);
                Func<SaleCharge, bool> isOtherCharge = IsOtherCharge;

                // Types 1 and 2 and IsOtherCharge split the charges without overlap, so the three
                // sums add up to the week's total charges.
                IEnumerable<SaleCharge> charges = thisWeek.SelectMany(s => s.Charges);

                decimal investorCharges = charges.Where(isInvestorPayment).Sum(c => c.Amount);
                decimal commissionCharges = charges.Where(isCommission).Sum(c => c.Amount);
                decimal otherCharges = charges.Where(isOtherCharge).Sum(c => c.Amount);

                return new Tuple<YummyWeek, decimal, decimal, decimal>(w, investorCharges, commissionCharges, otherCharges);
            }

            return weeks.Select(calculate).ToArray();
        }

        /// <summary>
        /// A charge that is neither an investor payment (type 1) nor a commission (type 2).
        /// </summary>
        public static bool IsOtherCharge(SaleCharge charge)
        {
            return charge.ChargeTypeId != 1 && charge.ChargeTypeId != 2;
        }

        /// <summary>
        /// The punnet types that have at least one sale day, in the order of punnetTypes.
        /// </summary>
        public static PunnetType[] UsedPunnetTypes(IEnumerable<PunnetSaleDay> saleDays, IEnumerable<PunnetType> punnetTypes)
        {
            // saleDays is enumerated once for each punnet type.
            return punnetTypes.Where(p => saleDays.Any(d => d.PunnetTypeId == p.PunnetTypeId)).ToArray();
        }

        /// <summary>
        /// Face-value kilograms of the trays, by each tray's punnet type.
        /// </summary>
        public static double CalculateKgs(IEnumerable<PalletTray> trays, IEnumerable<PunnetType> punnetTypes)
        {
            // An empty tray sequence gives 0.
            return trays.Sum(t => t.CalculateWeightFaceValueKgs(punnetTypes));
        }
    }
}
