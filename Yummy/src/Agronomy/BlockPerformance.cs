/*
 * Builds per-block harvest summaries from worker performance records. Picking events from picker
 * records are grouped by block and their weights totalled, then joined with block, location,
 * cultivar and per-block cost data. The record's computed properties derive per-plant yield,
 * average hours and cost per packable unit of weight from those totals.
 */
using Yummy.Agronomy;
using Yummy.List;
using Yummy.Performance;
using Yummy.Picking;

namespace Yummy.Agronomy;

public record BlockPerformance(
    int BlockId,
    string BlockName,
    Guid CultivarGuid,
    string CultivarName,
    string LocationName,
    decimal Weight,
    decimal RubbishWeight,
    int? PlantCount,
    string DivisionCode,
    int WorkerCount,
    decimal TotalWorkHours,
    decimal Cost
    ) : IProductionData
{
    public decimal PackableWeight => Weight - RubbishWeight;
    /// <summary>
    /// A null PlantCount makes the lifted division yield null as well, so both "no count" and "zero
    /// plants" give null.
    /// </summary>
    public decimal? GramsPerPlant => PlantCount == 0 ? null : Weight / PlantCount;
    public decimal? PackableGramsPerPlant => PlantCount == 0 ? null : PackableWeight / PlantCount;
    public decimal AverageWorkHours => WorkerCount == 0 ? 0 : TotalWorkHours / WorkerCount;
    /// <summary>
    /// Cost is spread over packable weight only, e.g. Weight 100, RubbishWeight 10 and Cost 45 give
    /// 45 / 90 = 0.5; zero packable weight gives 0.
    /// </summary>
    public decimal CostPerKg => PackableWeight == 0 ? 0 : Cost / PackableWeight;

    public static IEnumerable<BlockPerformance> Create(
        IEnumerable<PerfWorkerPay> perfRecords,
        IEnumerable<Block> blocks,
        IEnumerable<Yummy.List.Cultivar> cultivars,
        IEnumerable<Yummy.List.Location> locations)
    {
        var pickers = perfRecords.Where(pp => pp.Perf is PerfPicker).Select(pp => pp.Perf as PerfPicker);
        var highVolumes = pickers.SelectMany(p => p.Events);
        var blockCosts = perfRecords.GetAllBlockCosts();
        // Weight counts every event in the block, rubbish included, while RubbishKgs sums only
        // events flagged IsRubbish.
        var result = highVolumes.GroupBy(r => r.BlockId).Select(g =>
            new
            {
                BlockId = g.Key,
                TotalKgs = g.Sum(a => a.KgsPicked),
                OuterCount = g.Sum(a => a.OuterCount),
                InnerCount = g.Sum(a => a.InnerCount),
                RubbishKgs = g.Where(a => a.IsRubbish).Sum(a => a.KgsPicked),
            }
        ).Select(p =>
        {
            // An unknown block leaves the name fields null and CultivarGuid as Guid.Empty.
            var block = blocks.FirstOrDefault(b => b.BlockId == p.BlockId);
            var location = locations.FirstOrDefault(l => l.Id == block?.LocationId);
            var cultivar = cultivars.FirstOrDefault(c => c.CultivarGuid == block?.CultivarGuid);
            // First throws if a picked block has no cost entry, so every block with events needs
            // one.
            var cost = blockCosts.First(bc => bc.BlockId == p.BlockId);

            return new BlockPerformance(
                BlockId: p.BlockId,
                BlockName: block?.DisplayName,
                CultivarGuid: block?.CultivarGuid ?? Guid.Empty,
                CultivarName: block?.CultivarName,
                LocationName: location?.LocationName,
                Weight: p.TotalKgs,
                RubbishWeight: p.RubbishKgs,
                PlantCount: block?.PlantCount,
                DivisionCode: cultivar?.DivisionCode,
                WorkerCount: cost.WorkerCount,
                TotalWorkHours: cost.Hours,
                Cost: cost.Cost
            );
        });

        // ToList runs the grouping and lookups once, rather than on each enumeration.
        return result.ToList();
    }
}
