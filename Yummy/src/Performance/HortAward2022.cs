using System;
using System.Linq;
using System.Collections.Generic;
using Yummy.Picking;

namespace Yummy.Performance;

public class HortAward2022: IPayCalculator {

    /// <summary>
    /// Piece rates are set so a worker at target output earns 15% above the hourly rate.
    /// </summary>
    public const decimal PieceRateFactor = 1.15m;
    
    /// <summary>
    /// A period is floored per worker entry and summed, so one low entry pays the hourly amount
    /// while the others keep piece pay.
    /// </summary>
    public static (bool IsMinPay, decimal Earned) ApplyMinimumFloor(IPerfWorker perf) {
        if (perf is IPerfWorkerPeriod p) {
            var pay = p.PerfWorkers.Select(a => ApplyMinimumFloor(a));
            return (pay.Any(a => a.IsMinPay), pay.Sum(a => a.Earned));
        }
        if (perf.HoursWorked <= 0) { // can't work out rate
            return (false, perf.PayIfPieceRate);
        }
        if(!perf.CanPieceWork) { // no piece rate defined?
            return (false, perf.PayIfHourly);
        }
        // Ties take the hourly floor and report it as minimum pay.
        if (perf.PieceValuePerHour > perf.PayRateHourly) { // beat the minimum?
            return (false, perf.PayIfPieceRate);
        }
        return (true, perf.PayIfHourly); // took the higher of the floor
    }
    
    public decimal CalculatePay(IPerfWorker p) => ApplyMinimumFloor(p).Earned;
        
    /// <summary>
    /// Calculate the average rate (number approved, qty paid) for a worker and a unit.
    /// Since there's no single approved number, we'll just average the payable ones. 
    /// Should not be using average for Max anyway.
    /// </summary>
    // send all PerfWorkerPays whose WorkUnits.Contains this UnitName
    public PieceRateCalculation CalculateRate(IEnumerable<IPerfWorker> workers, string payableVariantName) {
        int nWorkers = workers.Count();
        decimal payableQty = workers.Sum(a => a.PayableQty);
        decimal hours = (decimal)workers.Sum(a => a.HoursWorked);
        // Null when no hours were worked, so no unit rate is derived.
        decimal? AvgUnitsPerHour = hours <= 0 ? null : (payableQty / hours);

        // One group per hourly rate, smallest group first. Example: rate 25 and 20 units per hour
        // gives 25 * 1.15 / 20 = 1.4375 per unit.
        var minMaxGroups = workers
            .GroupBy(w => w.PayRateHourly)
            .OrderBy(g => g.Count())
            .Select(g =>
            {
                int nPaidMin = g.Count();
                decimal? minWage = g.Key;
                decimal? maxWage = g.Key * PieceRateFactor;
                decimal? minUnitRateNtd = g.Key * PieceRateFactor;
                decimal? minUnitRate = AvgUnitsPerHour == null || AvgUnitsPerHour == 0 ? null : minUnitRateNtd / (AvgUnitsPerHour.Value);
                return new PieceRatePayGroup(nPaidMin, minWage, maxWage, minUnitRate);
            });

        return new PieceRateCalculation(nWorkers, payableQty, hours, payableVariantName, minMaxGroups.ToArray());
    }

    // only piece workers who are not paid hourly and have enough experience
    public IEnumerable<IPerfWorker> ApplyFilter(IEnumerable<IPerfWorker> perfs) => perfs.Where(a =>
        a.CanPieceWork && !a.IsPaidHourly && 
        (a.Experience ?? 0) >= 76
    ).ToList();

    public IEnumerable<UnitRate> TransformOutputsToRates(
        PerfWorkerPay p,
        IEnumerable<UnitOutputTarget> rates) =>
            rates.Select(r => new UnitRate(r.UnitName,
                r.TargetOutputPerHour == null ? default(decimal?) :
                r.TargetOutputPerHour == 0 ? 0m :
                (p.Perf.PayRateHourly * PieceRateFactor / r.TargetOutputPerHour),
                r.PayBy));

    // map all events to a package of UnitCost
    public void SetEventCosts(
        IEnumerable<PickEventPerformance> events,
        PerfWorkerPay p) {
            // At or below the hourly floor, cost is time cost split across units by weight, or
            // evenly when no kg were recorded.
            if (p.Perf.IsPaidHourly || p.Perf.PieceValuePerHour <= p.Perf.PayRateHourly) {
                // low performance: simple treatment
                foreach (var e in events) {
                    var hrsCost = e.HoursWorked * p.Perf.PayRateHourly;
                    var avgKg = e.KgsPicked;
                    foreach (var u in e.Units) {
                        decimal calCost = avgKg == 0 ? hrsCost / e.Units.Length : hrsCost * u.Kgs / avgKg;
                        u.SetCost(Math.Round(calCost, 4));
                    }
                }
                return;
            }
            foreach (var e in events) {
                foreach (var u in e.Units) {
                    // A unit with no matching work unit gets a null cost.
                    var rate = p.Perf.WorkUnits.FirstOrDefault(a => a.UnitName == u.UnitName).Rate;
                    var qty = u.PayableQty;
                    u.SetCost(rate == null ? default(decimal?) : rate.Value * qty);
                }
            }
    }
}
