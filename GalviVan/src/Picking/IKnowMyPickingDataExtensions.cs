using Yummy.Agronomy;
using GalviVan.DataStore;
using Yummy.Employees;
using Yummy.List;
using Yummy.Picking;
using Yummy.Work;

namespace GalviVan.Picking;

/// <summary>
/// Picking checks run against local queries, so they answer from locally cached data.
/// </summary>
public static class IKnowMyPickingDataExtensions {
    public static async Task<(bool Found, bool IWorkToday, bool IWorkHere)> ValidatePicker(
        this IKnowMyPickingData vm,
        SimpleLocalQuery<EmployeeSummary, int> employeeQuery,
        SimpleLocalQuery<Block, int> blockQuery,
        SeriousLocalQuery<RawTimesheetRecord, Guid> timesheetQuery,
        SeriousLocalQuery<PickRecord, Guid> pickQuery,
        SimpleLocalQuery<TimesheetActivityDto, int> activitiesQuery,
        int employeeId,
        int blockId) {

        var employee = await employeeQuery.GetAsync(employeeId);
        if (employee == null)
            return (false, false, false);

        return await vm.ValidatePicker(employee, blockQuery, timesheetQuery, pickQuery, activitiesQuery, blockId);
    }

    /// <summary>
    /// Found is false only when no employee is given; IWorkHere is also true when the block is
    /// unknown, so an unknown block never blocks a picker.
    /// </summary>
    public static async Task<(bool Found, bool IWorkToday, bool IWorkHere)> ValidatePicker(
        this IKnowMyPickingData vm,
        EmployeeSummary? employee,
        SimpleLocalQuery<Block, int> blockQuery,
        SeriousLocalQuery<RawTimesheetRecord, Guid> timesheetQuery,
        SeriousLocalQuery<PickRecord, Guid> pickQuery,
        SimpleLocalQuery<TimesheetActivityDto, int> activitiesQuery,
        int blockId) {

        if (employee == null)
            return (false, false, false);

        // Local midnight today; only timesheets and picks since then count.
        var today = DateTimeOffset.Now.Date;
        var recordsTask = timesheetQuery.GetSinceAsync(today, employee.EmployeeId);
        var pickTask = pickQuery.GetSinceAsync(today, employee.EmployeeId);

        var blockTask = blockQuery.GetAsync(blockId);
        var activitiesTask = activitiesQuery.GetAllAsync();

        // The four lookups run together; the awaits below only collect finished results.
        await Task.WhenAll( recordsTask, pickTask, blockTask, activitiesTask);

        RawTimesheetRecord[] records = (await recordsTask).ToArray();
        TimesheetActivityDto[] activities = (await activitiesTask).ToArray();
        Block? block = await blockTask;
        PickRecord[] picks = (await pickTask).ToArray();

        // Did the picker start working today?
        var IWorkToday = records.Any(a => activities.FirstOrDefault(b => b.Id == a.ActivityId)?.SystemCode == "PICKING")
            || picks.Any();
        // Is THIS the right block to start at?
        var IWorkHere = block == null || records.Any(a => a.LocationId == block.LocationId);

        // Without a matching timesheet, a pick made today at another block of the same location
        // also counts as working here.
        if (block != null && !IWorkHere) {
            // Check if any of the picks started here? Null might be if the block has been deleted
            foreach (var rec in picks) {
                // One lookup per pick, in order; the loop stops at the first match.
                var work = await blockQuery.GetAsync(rec.BlockId);
                if (work != null && work.LocationId == block.LocationId) {
                    IWorkHere = true;
                    break;
                }
            }
        }
        return (true, IWorkToday, IWorkHere);
    }

    /// <summary>
    /// Check that the block's cultivars matches the divison of the tray
    /// (to prevent mixed division bins)
    /// </summary>
    public static async Task<bool> ValidateBlockTrayCombo(
        this IKnowMyPickingData vm,
        SimpleLocalQuery<Cultivar, Guid> cultivarsQuery,
        TrayDefinition? definition,
        Block? block,
        BlockRow? row = null, 
        BlockCell? cell = null) {

        // A missing block or tray definition fails the check rather than passing it.
        if (block == null || definition == null)
            return false;
        if (definition.DivisionCode == null)
            return true; // no division means no check

        var cultivars = await cultivarsQuery.GetAllAsync();
        // Check the cell? If cell is unique, else check the row, else just check the block!
        Cultivar? cultivar = null;
        // The cell wins over the row and the row over the block; an unknown cultivar at one level
        // falls through to the next.
        if (cell != null) {
            cultivar = cultivars.FirstOrDefault(a => a.CultivarGuid == cell.CultivarGuid);
        }
        if (row != null && cultivar == null) {
            cultivar = cultivars.FirstOrDefault(a => a.CultivarGuid == row.CultivarGuid);
        }
        if (cultivar == null) { 
            cultivar = cultivars.FirstOrDefault(a => a.CultivarGuid == block.CultivarGuid);
        }

        if (cultivar == null) 
            return false; // found no cultivar for this bin

        // returns false on mismatch division code!
        return cultivar.DivisionCode == definition.DivisionCode;

    }
}
