/*
 * Turns PackerStats into display models by attaching each packer's employee name and converting
 * their counts with PunnetCountVM.From against the given punnet types.
 */
using Yummy.Employees;
using Yummy.List;

namespace Yummy.Packing.PunnetScanning;

public class PackerStatsVM
{
    public PackerStatsVM(int employeeId, string? employeeName, IEnumerable<PunnetCountVM> punnetCounts)
    {
        EmployeeId = employeeId;
        EmployeeName = employeeName;
        PunnetCounts = punnetCounts;
    }

    public int EmployeeId { get; private set; }

    public string? EmployeeName { get; private set; }

    public IEnumerable<PunnetCountVM> PunnetCounts { get; private set; }

    /// <summary>
    /// Output order follows packerStats. The name is the DisplayName of the first employee with a
    /// matching id, or null when none matches, and the employees are searched again for every
    /// packer.
    /// </summary>
    public PackerStatsVM[] From(IEnumerable<PackerStats> packerStats, IEnumerable<EmployeeSummary> employees, IEnumerable<PunnetType> punnetTypes) =>
        [.. packerStats.Select(a =>
            new PackerStatsVM(
                a.EmployeeId,
                employees.FirstOrDefault(e => e.EmployeeId == a.EmployeeId)?.DisplayName,
                PunnetCountVM.From(a.PunnetCounts, punnetTypes)
            )
        )];
}
