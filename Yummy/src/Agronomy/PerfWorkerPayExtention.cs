/*
 * Splits pickers' pay into hours and cost for each block. GetBlockCosts walks one worker's events
 * in time order. It charges the time since the previous event to each event's block and prices it
 * hourly or by piece rate, then takes lunch off the block whose event ended the longest gap.
 * GetAllBlockCosts merges the per-worker results by block id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Performance;
using Yummy.Picking;

namespace Yummy.Agronomy;

public static class PerfWorkerPayExtention {
    public static IEnumerable<BlockCostCounter> GetAllBlockCosts(this IEnumerable<PerfWorkerPay> pwps) {
        // The count passed on is the number of worker results for a block, not the number of
        // events.
        return pwps.SelectMany(pp => pp.GetBlockCosts()).GroupBy(c => c.BlockId).Select(g => new BlockCostCounter(g.Key, g.Sum(a => a.Hours), g.Sum(a => a.Cost), g.Count())).ToList();
    }
    public static IEnumerable<BlockCostCounter> GetBlockCosts(this PerfWorkerPay pp) {
        var picker = pp.Perf as PerfPicker;
        var w = pp.Perf as IPerfWorker;
        var gets = new Dictionary<int, BlockCostCounter>();
        // A performance that is not a picker yields no blocks.
        if (picker == null) {
            return gets.Values;
        }

        var events = picker.Events.OrderBy(e => e.RecordedAt).ToList();
        var sd = w.GetStartTime();
        var lunchTimeIndex = -1;
        var longestTime = 0m;

        for (var i = 0; i < events.Count; i++) {
            var blockId = events[i].BlockId;
            decimal timediff;
            if (i == 0) {
                // The first event is charged from the start time, or a flat half hour when no
                // start time is known.
                timediff = sd.HasValue ? (decimal)(events[i].RecordedAt - sd.Value).TotalHours : 0.5m;
            } else {
                timediff = (decimal)(events[i].RecordedAt - events[i - 1].RecordedAt).TotalHours;
                if (longestTime < timediff) {
                    longestTime = timediff;
                    lunchTimeIndex = i;
                }
            }

            decimal cost;
            // Hourly pay is elapsed hours times the rate. Piece pay is the unit rate times kg,
            // outers or inners, and kg is the default. A null product counts as 0.
            if (!pp.AboveHourly) {
                cost = timediff * picker.PayRateHourly;
            } else {
                var wu = picker.WorkUnits.FirstOrDefault(u => u.UnitName == events[i].UnitName);
                var rateamt = wu.PayBy switch {
                    RateType.byKg => events[i].KgsPicked,
                    RateType.byOuter => (decimal)events[i].OuterCount,
                    RateType.byInner => (decimal)events[i].InnerCount,
                    _ => events[i].KgsPicked
                };
                cost = (wu.Rate * rateamt) ?? 0m;
            }
            if (gets.TryGetValue(blockId, out var bcc)) {
                bcc.Cost += cost;
                bcc.Hours += timediff;
            } else {
                gets.Add(blockId, new BlockCostCounter(blockId, timediff, cost, 1));
            }
        }

        // Lunch is deducted only when the longest gap exceeds it: with lunch 0.5 and a 0.75-hour
        // gap, that block loses 0.5 hours, and on hourly pay it also loses 0.5 times the rate.
        if (w.LunchTime > 0 && longestTime > w.LunchTime) {
            var blockId = events[lunchTimeIndex].BlockId;
            gets[blockId].Hours -= w.LunchTime;
            if (!pp.AboveHourly) {
                gets[blockId].Cost -= w.LunchTime * picker.PayRateHourly;
            }
        }

        return gets.Values;
    }
}
