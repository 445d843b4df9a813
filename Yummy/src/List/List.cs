/*
 * Records for hosts with their regions, and for location display rows.
 */
namespace Yummy.List;

public record HostFarm(string HostCode,string HostName,IEnumerable<Region> Regions);

// Display model
public record LocationItemDisplayVM(int? LocationId, string Name, object Thing, int? Amount = null)
{
    /// <summary>
    /// Both checks are false when Thing is any other type.
    /// </summary>
    public bool IsRegion => Thing is Region;
    public bool IsHost => Thing is HostFarm;
}
