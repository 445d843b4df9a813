/*
 * Summarises one pick session's events per block into a flat performance record, joining block,
 * cultivar and grower data and deriving per-hour rates that are left out of JSON. CreateFrom
 * groups the events by block and sums hours, kilos, counts and cost for each group.
 */
using System.Text.Json.Serialization;

namespace Yummy.Picking.Crunch;

public record BlockSessionPerfStats (int BlockId, int FieldNumber, string BlockName, int PlantCount,
    string CultivarName, string? Nursery, string? BlockGroup, string OrgCode, int SessionId, 
    string SessionName, DateTime WorkDate, string DivisionCode, string DivisionName, 
    string LocationName, string ActivityName, DateTimeOffset ModifiedAt, 
    decimal HoursWorked, int WorkerCount, decimal KgsPicked, decimal RubbishKgs, decimal OuterCount, decimal InnerCount, decimal Cost)
{
    /// <summary>
    /// Returns 0 rather than dividing by zero when no hours were worked; for example, 120 kg over 8
    /// hours gives 15.
    /// </summary>
    [JsonIgnore] 
    public decimal KgsPerHour => HoursWorked == 0 ? 0 : KgsPicked / HoursWorked;
    /// <summary>
    /// Subtracts rubbish before dividing, so 120 kg with 20 kg rubbish over 8 hours gives 12.5.
    /// </summary>
    [JsonIgnore] 
    public decimal GoodKgsPerHour => HoursWorked == 0 ? 0 : (KgsPicked - RubbishKgs) / HoursWorked;
    
    public static IEnumerable<BlockSessionPerfStats> CreateFrom(string orgCode, PickSession session, IEnumerable<PickEventPerformance> pickEvents, IEnumerable<Yummy.Agronomy.Block> blocks, 
        IEnumerable<Yummy.List.Cultivar> cultivars, IEnumerable<Yummy.List.RunnerGrower> growers, DateTimeOffset readTime)
    {
        return pickEvents
            .GroupBy(p => p.BlockId)
            .Select(g => (g.Key, g.OrderBy(a=>a.RecordedAt).ToList()))
            .Select(a =>
            {
                // First throws if the block or its cultivar is absent, while a missing grower only
                // leaves Nursery null.
                var block = blocks.First(b => b.BlockId == a.Key);
                var cultivar = cultivars.First(ca => ca.CultivarGuid == block.CultivarGuid);
                var grower = growers.FirstOrDefault(gr=>gr.GrowerId == block.GrowerId);
                // A missing plant count becomes 10000, WorkerCount counts distinct employees, a
                // null cost adds 0, and ModifiedAt takes readTime.
                return new BlockSessionPerfStats(block.BlockId, block.FieldNumber,block.Name, block.PlantCount.GetValueOrDefault(10000),
                    cultivar.Description, grower?.Description, null,
                    orgCode, session.SessionId!.Value, session.SessionDescription, session.WorkDate, 
                    session.DivisionCode, session.DivisionName, session.LocationName, session.ActivityName, readTime,
                    a.Item2.Sum(a=>a.HoursWorked), a.Item2.Select(a=>a.EmployeeId).Distinct().Count(), a.Item2.Sum(a=>a.KgsPicked),
                    a.Item2.Sum(a=>a.RubbishKgs), a.Item2.Sum(a=>a.ContainerCount), a.Item2.Sum(a=>a.InnerCount), a.Item2.Sum(a=>a.Cost.GetValueOrDefault()));
            })
            .ToList();
    }
}
