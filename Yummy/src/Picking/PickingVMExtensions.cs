namespace Yummy.Picking;

using Yummy.Agronomy;
using Yummy.Employees;
using Yummy.List;


/// <summary>
/// Extension methods for <see cref="IPickingVM"/> implementations.
/// </summary>
public static class PickingVMExtensions
{
    /// <summary>
    /// Run <see cref="PickTray.DetectTheft"/> against a collection of weigh-ins using the VM's definitions, cultivars,
    /// selected block and scanned tray ids. Returns <c>(detected, doubleScanned)</c>.
    /// </summary>
    public static async System.Threading.Tasks.Task<(bool detected, IEnumerable<PickTray> doubleScanned)> CheckForTheft(this ITraceablePickingVM vm, IEnumerable<PickTray> weighIns)
        => PickTray.DetectTheft(weighIns, vm.Definitions, vm.Cultivars, vm.SelectedBlock, vm.Trays.Where(a => a.TrayId.HasValue)
                .Select(a => a.TrayId.Value).ToArray());


    /// <summary>
    /// Compose a detail string listing, for every double-scanned unit, how many minutes ago it was scanned and by which picker,
    /// joined by ", ". Those units are marked. Returns <c>null</c> if nothing has been detected.
    /// </summary>
    public static string ComposeTheftInfo(this ITraceablePickingVM vm, bool detected, IEnumerable<PickTray> doubleScannedTrays)
    {
        // Stays null until the first match, so the method returns null when detection is on but no
        // scanned tray matches.
        string info = null;

        if (!detected)
            return null;

        foreach (var t in vm.Trays)
        {
            // Matching is by tray number only, so two double-scan records with the same number
            // resolve to the first one.
            var match = doubleScannedTrays.FirstOrDefault(a => a.TrayNumber == t.TrayId);
            if (match == null)
                continue;

            // The marker is only ever set here, never cleared; MarkTraysAsStolen resets markers
            // left from earlier calls.
            t.LookHere = true;

            // Minutes are rounded to two places away from zero, so 90 seconds shows as 1.5; a
            // picker not found in Employees leaves a trailing blank name.
            string pickInfo = $"Tray {t.TrayId} scanned {Math.Round((DateTimeOffset.Now - match.PickedAt).TotalMinutes, 2, MidpointRounding.AwayFromZero)} "
                            + $"min ago by {match.EmployeeId} {vm.Employees.FirstOrDefault(a => a.EmployeeId == match.EmployeeId)?.DisplayName}";

            // The first entry starts the string and later ones are appended with ", ", giving
            // "Tray 5 ... , Tray 9 ...".
            if (string.IsNullOrWhiteSpace(info))
                info = pickInfo;
            else
                info += $", {pickInfo}";
        }

        return info;
    }

    
    /// <summary>
    /// Reflect the consolidated detection state back onto the per-unit <see cref="IPickingTrayVM.LookHere"/> markers — set on every
    /// unit that was double-scanned, otherwise clear all markers.
    /// </summary>
    public static void MarkTraysAsStolen(this ITraceablePickingVM vm, bool detected, IEnumerable<PickTray> doubleScannedTrays)
    {
        // Copied to a list so the loops below run over one snapshot of the trays.
        List<IPickingTrayVM> trays = vm.Trays.ToList();

        // When nothing is detected every marker is cleared, so markers from an earlier run do not
        // linger.
        if (!detected)
        {
            foreach (var t in trays)
                if (t != null)
                    t.LookHere = false;

            return;
        }

        foreach (var t in trays)
        {
            if (t == null)
                continue;

            // Cleared before matching so a tray no longer in the double-scanned set loses its
            // marker.
            t.LookHere = false;

            var match = doubleScannedTrays.FirstOrDefault(a => a.TrayNumber == t.TrayId);
            if (match != null)
                t.LookHere = true;
        }
    }


    /// <summary>
    /// Returns <c>true</c> when the scanned units are mixed — at least one rubbish scan AND at least one non-rubbish — OR when the
    /// scans resolve to more than one payslip description. Unit numbers without a definition are ignored.
    /// </summary>
    public static bool TraysAreMixed(this ITraceablePickingVM vm)
    {
        // With no scans or no block there is nothing to compare, so the trays count as not mixed.
        if (vm.ScannedTrays == 0)
            return false;

        if (vm.SelectedBlock == null)
            return false;

        var divCode = Division.GetDivisionCode(vm.Cultivars, vm.SelectedBlock);

        // Rubbish and non-rubbish are tested separately over the same trays; one of each is enough
        // to call the scan mixed.
        var hasRubbish = vm.Trays.Any(a => a.TrayId.HasValue && TrayDefinition.IsRubbishContainer(a.TrayId.Value, divCode, vm.Definitions));
        var hasNonRubbish = vm.Trays.Any(a => a.TrayId.HasValue && !TrayDefinition.IsRubbishContainer(a.TrayId.Value, divCode, vm.Definitions));
        if (hasRubbish && hasNonRubbish)
            return true;

        // Trays whose number has no definition give a null description and are dropped, so they
        // never count as a second kind.
        var nonRubbishDivisions = vm.Trays
            .Where(a => a.TrayId.HasValue)
            .Select(a => TrayDefinition.FromTrayNumber(a.TrayId.Value, vm.Definitions, divCode)?.PayslipDesc)
            .Where(a => a != null)
            .Distinct()
            .Count();

        return nonRubbishDivisions > 1;
    }


    /// <summary>
    /// Returns <c>true</c> when every scanned <see cref="IPickingTrayVM"/> has a definition for the selected block's
    /// division. Returns <c>false</c> when at least one unit has no definition for that division code.
    /// </summary>
    public static bool ContainersMatchField(this ITraceablePickingVM vm)
    {
        // No block or no scans means there is nothing to check, so the trays count as matching.
        if (vm.SelectedBlock == null)
            return true;

        if (vm.ScannedTrays == 0)
            return true;

        var divCode = Division.GetDivisionCode(vm.Cultivars, vm.SelectedBlock);

        foreach (var t in vm.Trays)
        {
            // Trays without an id are skipped; the first id lacking a definition for the division
            // fails the whole check.
            if (t.TrayId.HasValue)
            {
                var def = TrayDefinition.GetDefinition(t.TrayId.Value, divCode, vm.Definitions);
                if (def == null)
                    return false;
            }
        }

        return true;
    }


    /// <summary>
    /// Validates an employee ID against the VM's collection of <see cref="EmployeeSummary"/> objects.
    /// </summary>
    /// <param name="vm">The VM whose employees are validated against.</param>
    /// <param name="employeeId">The employee ID to validate.</param>
    /// <returns>A tuple indicating whether the employee ID is valid and the associated employee.</returns>
    public static (bool Valid, EmployeeSummary Employee) ValidateEmployee(this IPickingVM vm, int employeeId) => validateEmployee(vm.Employees, employeeId);

    private static (bool Valid, EmployeeSummary Employee) validateEmployee(IEnumerable<EmployeeSummary> employees, int employeeId)
    {
        // Zero and negative ids are never valid and are rejected without searching the list.
        if (employees is null || employeeId <= 0)
            return (false, null);

        var employee = employees.FirstOrDefault(a => a.EmployeeId == employeeId);
        return (employee != null, employee);

    }


    /// <summary>
    /// Validates a field input string against the VM's collection of blocks.
    /// </summary>
    /// <param name="vm">The VM whose blocks are validated against.</param>
    /// <param name="input">The field input string.</param>
    /// <returns>A tuple indicating whether the field is valid and the associated block.</returns>
    public static (bool Valid, Block Block) ValidateBlock(this IPickingVM vm, string input) => validateField(vm.Blocks, input);

    private static (bool Valid, Block Block) validateField(IEnumerable<Block> blocks, string input)
    {
        // An empty or missing block list rejects every input.
        if (blocks is null || blocks.Count() == 0)
            return (false, null);

        if (string.IsNullOrWhiteSpace(input))
            return (false, null);

        // Input must start with a digit, so a leading sign or space is refused even where int
        // parsing would accept it.
        if (!string.IsNullOrWhiteSpace(input) && !char.IsDigit(input[0]))
            return (false, null);

        // Input that starts with a digit but does not parse as an int, such as "12a" or an
        // overflowing value, is rejected.
        if (Int32.TryParse(input, out int fieldNumber))
        {
            var block = blocks.FirstOrDefault(a => a.FieldNumber == fieldNumber);
            if (block is null)
                return (false, null);
            return (true, block);
        }
        return (false, null);
    }
}
