/*
 * Holds harvest weight data for a date range and the record types that feed it. CreatePeriod sums
 * Weight and RubbishWeight over any IProductionData sequence, such as ProductionAtom or
 * BlockCultivarProduction items, and stores those totals with the items. ProductionAtomDisplay
 * carries the same kind of figures as doubles for display and works out the packable weight.
 * BlockCostCounter is a separate mutable tally of hours, cost and workers per block.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Yummy.Agronomy;

public class ProductionPeriod<T> where T : IProductionData
{
    public ProductionPeriod(DateTime startDay, DateTime endDay, IEnumerable<T> productionData, decimal weight, decimal rubbishWeight)
    {
        StartDay = startDay;
        EndDay = endDay;
        ProductionData = productionData;
        Weight = weight;
        RubbishWeight = rubbishWeight;
    }

    public DateTime StartDay { get; private set; }
    public DateTime EndDay { get; private set; }
    public IEnumerable<T> ProductionData { get; private set; }
    public decimal Weight { get; private set; }
    public decimal RubbishWeight { get; private set; }

    public static ProductionPeriod<T> CreatePeriod(DateTime startDay, DateTime endDay, IEnumerable<T> productionData)
    {
        // The sequence is enumerated by each Sum and stored as given, so a lazy query is run again
        // whenever ProductionData is read. An empty sequence gives totals of 0. For items weighing
        // 10 and 5 with rubbish 1 and 2, Weight is 15 and RubbishWeight is 3.
        return new ProductionPeriod<T>(startDay, endDay, productionData, productionData.Sum(a => a.Weight),productionData.Sum(a => a.RubbishWeight));
    }
}

/// <summary>
/// One weight record for a block. RowId and CellId are nullable, so a record can cover a whole
/// block or a whole row.
/// </summary>
public class ProductionAtom : IProductionData
{
    public ProductionAtom(int blockId, int? rowId, int? cellId, decimal weight, decimal rubbishWeight)
    {
        BlockId = blockId;
        RowId = rowId;
        CellId = cellId;
        Weight = weight;
        RubbishWeight = rubbishWeight;
    }

    public int BlockId { get; private set; }
    public int? RowId { get; private set; }
    public int? CellId { get; private set; }
    public decimal Weight { get; private set; }
    public decimal RubbishWeight { get; private set; }
}

public class ProductionAtomDisplay
{
    public ProductionAtomDisplay(int blockId, int? rowId, int? cellId, double weight, double rubbishWeight)
    {
        BlockId = blockId;
        RowId = rowId;
        CellId = cellId;
        Weight = weight;
        RubbishWeight = rubbishWeight;
    }

    public int BlockId { get; private set; }
    public string BlockName { get; private set; }
    public int? RowId { get; private set; }
    public string RowName { get; private set; }
    public int? CellId { get; private set; }
    public string CellName { get; private set; }
    public double Weight { get; private set; }
    public double RubbishWeight { get; private set; }
    /// <summary>
    /// Computed on every read. For example, Weight 120.5 and RubbishWeight 20.5 give 100. It goes
    /// negative if rubbish exceeds the total.
    /// </summary>
    public double PackableWeight => Weight - RubbishWeight;
}

/// <summary>
/// Weight totals keyed by block and cultivar GUID rather than by row or cell.
/// </summary>
public class BlockCultivarProduction : IProductionData
{
    public BlockCultivarProduction(int blockId, Guid cultivar, decimal weight, decimal rubbishWeight)
    {
        BlockId = blockId;
        Cultivar = cultivar;
        Weight = weight;
        RubbishWeight = rubbishWeight;
    }

    public int BlockId { get; private set; }
    public Guid Cultivar { get; private set; }
    public decimal Weight { get; private set; }
    public decimal RubbishWeight { get; private set; }
}

/// <summary>
/// The values are public fields, not properties, so callers can add hours, cost and worker counts
/// to them directly.
/// </summary>
public class BlockCostCounter
{
    public int BlockId;
    public decimal Hours;
    public decimal Cost;
    public int WorkerCount;

    public BlockCostCounter(int blockId, decimal hours, decimal cost, int workerCount)
    {
        BlockId = blockId;
        Hours = hours;
        Cost = cost;
        WorkerCount = workerCount;
    }
}
