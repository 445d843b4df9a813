/*
 * Groups one packer's punnet counts under their employee id, keeping the counts as the sequence
 * passed in.
 */
namespace Yummy.Packing.PunnetScanning;

public class PackerStats
{
    public PackerStats(int employeeId, IEnumerable<PunnetCount> punnetCounts)
    {
        EmployeeId = employeeId;
        PunnetCounts = punnetCounts;
    }

    public int EmployeeId { get; private set; }

    public IEnumerable<PunnetCount> PunnetCounts { get; private set; }
}
