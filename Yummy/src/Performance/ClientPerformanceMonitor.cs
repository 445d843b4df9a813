/*
 * Computes a picker's performance as a whole-number percentage and maps that percentage to a grade
 * label. The percentage is pay earned at piece rates divided by what the same hours would earn at
 * the given hourly rate. Hours come from picking timesheet entries. Each pick record is resolved
 * through its block, row, cell, division, tray definition, activity and client pay rate before its
 * quantity is priced. Any lookup that fails stops the whole calculation with a failed result.
 */
using Yummy.Agronomy;
using Yummy.Picking;
using Yummy.Types;
using Yummy.Work;
using Yummy.List;

namespace Yummy.Performance;

public static class ClientPerformanceMonitor {

    public static ResultMessage<int> CalculatePickerPerformance(
        IEnumerable<PickRecord> pickRecords,
        IEnumerable<Block> blocks,
        IEnumerable<BlockRow> rows,
        IEnumerable<BlockCell> cells,
        IEnumerable<Session> sessions,
        IEnumerable<ClientUnitPayRate> rates,
        IEnumerable<TimesheetRecordSummary> times,
        IEnumerable<TimesheetActivity> activities,
        IEnumerable<Cultivar> cultivars,
        IEnumerable<TrayDefinition> trayDefinitions,
        double hourlyRate) {
        // Entries without a clock-on are skipped, entries still open count up to the current time,
        // and lunch time is subtracted directly from the hour total.
        double hrs = (double)times.Where(a => a.Activity.SystemCode == "PICKING" && a.ClockOn.HasValue)
            .Sum(a =>
            ((a.ClockOff ?? DateTime.Now) - a.ClockOn!.Value).TotalHours
            - (a.LunchTime ?? 0));
        if (hrs == 0) {
            if (pickRecords.Count() > 1) {
                // With no timesheet hours, two or more pick records fall back to the time from the
                // earliest pick until now, while one record or none fails.
                hrs = (DateTimeOffset.Now - pickRecords.Min(a => a.PickedAt)).TotalHours; // still going... assume today only
            } else {
                return ResultMessage<int>.Fail("No timesheet data available");
            }
        }
        double payable = 0.0D;
        // Only the session-less path is priced; any sessions fall through to the failure at the
        // end.
        if (!sessions.Any()) {
            foreach (var record in pickRecords) {
                Block? block = blocks.FirstOrDefault(a => a.BlockId == record.BlockId);
                BlockRow? r = record.RowId.HasValue ? rows.FirstOrDefault(a => a.RowId == record.RowId)! : null;
                BlockCell? c = record.CellId.HasValue ? cells.FirstOrDefault(a => a.CellId == record.CellId) : null;
                // A row or cell id that is set but not found fails, while an unset id is allowed
                // and passed on as null.
                if (block == null || (record.RowId.HasValue && r == null) || (record.CellId.HasValue && c == null)) {
                    return ResultMessage<int>.Fail("Can't locate the block combo");
                }
                int locId = block!.LocationId;
                string div = Division.GetDivisionCode(cultivars, block!, r, c);
                // A division of "GENERAL" is treated as undetermined.
                if (string.IsNullOrWhiteSpace(div) || div == "GENERAL") {
                    return ResultMessage<int>.Fail("Can't determine the division of a record");
                }
                var def = TrayDefinition.FromTrayNumber(record.UnitId, trayDefinitions, div);
                if (def == null) {
                    return ResultMessage<int>.Fail("Can't determine the tray definition of a record");
                }
                string unitName = def!.PayslipDesc;
                // Any picking activity of the division qualifies; the rate must then match
                // location, division, one of these activities and the tray's payslip description.
                int[] activityIds = activities.Where(a => a.SystemCode == "PICKING" && a.DivisionCode == div)
                    .Select(b => b.Id).ToArray();
                if (activityIds.Length == 0) {
                    return ResultMessage<int>.Fail("Can't determine the picking activity");
                }
                ClientUnitPayRate? rate = rates.FirstOrDefault(a =>
                   a.LocationId == locId
                   && a.DivisionCode == div
                   && activityIds.Contains(a.ActivityId)
                   && a.UnitName == unitName);
                if (rate == null || !Enum.IsDefined(typeof(PickQtyVariants), rate.PayBy)) {
                    return ResultMessage<int>.Fail("Unknown payrate type");
                }
                double amt = rate.Rate;
                PickQtyVariants payBy = (PickQtyVariants)rate.PayBy;
                // Kg pays by net weight, Outer by the fill fraction numerator/denominator, and
                // Inner by the numerator alone; e.g. a rate of 2.0 with fill 3/4 under Outer adds
                // 1.5.
                payable += amt * (payBy switch {
                    PickQtyVariants.Kg => record.NetWeight!,
                    PickQtyVariants.Outer => (double)record.FillFactorNumerator! / (double)record.FillFactorDenominator!,
                    PickQtyVariants.Inner => record.FillFactorNumerator!,
                    _ => throw new NotImplementedException()
                });
            }
            // Example: payable 300 at hourly rate 25 over 10 hours gives 300 / 250 * 100 = 120;
            // the int cast truncates any fraction.
            return ResultMessage<int>.Succeed((int)(payable / (hourlyRate * hrs) * 100.0D), "");
        }
        return ResultMessage<int>.Fail("Sessions are not currently supported");
    }

    ///<summary>
    ///Maps a performance percentage to a descriptive grade, with 100 to 105 being on target.
    ///</summary>
    public static string GetPerformanceGrade(int performancePercentage) {
        // Arms are tried in order, so each label covers values above the previous bound up to its
        // own; e.g. 97 gives "Below target" and 151 gives "Legendary".
        return performancePercentage switch {
            <= 75 => "No good",
            <= 80 => "Poor",
            <= 85 => "Very slow",
            <= 90 => "Slow",
            <= 95 => "A bit slow",
            <= 99 => "Below target",
            <= 105 => "Target",
            <= 115 => "Pretty good",
            <= 125 => "Really good",
            <= 135 => "Ka-ching $$$",
            <= 150 => "Amazing",
            _ => "Legendary"
        };
    }

}
