/*
 * Builds display rows for batches, newest start time first. Each batch is joined by key to the
 * division, location, grower and cultivar lists to get names. A row is flagged current when it is
 * the latest batch started today for its division and pack location pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.List;

namespace Yummy.Packing;

public class BatchNumberDisplayVM
{
    public BatchNumberDisplayVM(BatchNumber batch, bool isCurrent, string divisionName, string sourceLocation, string cultivar, string packLocation, string displayCode)
    {
        Batch = batch;
        IsCurrent = isCurrent;
        DivisionName = divisionName;
        SourceLocation = sourceLocation;
        Cultivar = cultivar;
        PackLocation = packLocation;
        DisplayCode = displayCode;
    }

    public BatchNumber Batch { get; private set; }
    public bool IsCurrent { get; private set; }
    public string DivisionName { get; private set; }
    public string SourceLocation { get; private set; }
    public string Cultivar { get; private set; }
    public string PackLocation { get; private set; }
    public string DisplayCode { get; private set; }

    public static IEnumerable<BatchNumberDisplayVM> FromBatches(IEnumerable<BatchNumber> batches,
        IEnumerable<Division> divisions,
        IEnumerable<Location> locations,
        IEnumerable<ContractGrower> growers,
        IEnumerable<Cultivar> cultivars)
    {
        var vms = new List<BatchNumberDisplayVM>();

        // Tracks which (division code, pack location) pairs already have a current batch. Because
        // batches arrive newest first, the first of today's batches seen for a pair is current,
        // and any later ones for that pair are not.
        var divsEncountered = new List<(string, int)>();
        var today = DateTime.Today;

        foreach (var batch in batches.OrderByDescending(a=>a.StartTime))
        {
            var isCurrent = false;
            if (batch.StartTime.Date == today && !divsEncountered.Contains((batch.DivisionCode, batch.PackLocationId)))
            {
                divsEncountered.Add((batch.DivisionCode, batch.PackLocationId));
                isCurrent = true;
            }
            var sourceLocation = locations.Where(a => a.Id == batch.SourceLocationId).Select(a => a.LocationName).FirstOrDefault();
            var contractGrower = growers.Where(a => a.Id == batch.ContractGrowerId).Select(a => a.Name).FirstOrDefault();

            // Chooses the source text. With both ids set, grower "G1" and location "L1" give "G1 -
            // L1". With only a location id, the result is the location name. Otherwise it is the
            // grower name, which is null when no grower matches.
            var source = batch switch {
                { SourceLocationId: not null, ContractGrowerId: not null } => contractGrower + " - " + sourceLocation,
                { SourceLocationId: not null } => sourceLocation,
                _ => contractGrower,
            };

            // A null display code falls back to "B-" plus the Id, e.g. "B-17", or to "B-???" when
            // the batch has no Id yet. An empty display code is not null, so it is kept as is.
            var disp = batch.DisplayCode ?? (batch.Id.HasValue ? $"B-{batch.Id}" : "B-???");

            var vm = new BatchNumberDisplayVM(batch,isCurrent,
                divisions.Where(a=>a.DivisionCode == batch.DivisionCode).Select(a=>a.Name).FirstOrDefault(),
                source,
                cultivars.Where(a=> batch.CultivarId.HasValue && a.CultivarGuid == batch.CultivarId.Value).Select(a=>a.Description).FirstOrDefault(),
                locations.Where(a=>a.Id == batch.PackLocationId).Select(a=>a.LocationName).FirstOrDefault(),
                disp
            );
            vms.Add(vm);
        }

        return vms;
    }
}
