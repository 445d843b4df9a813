/*
 * Carries cage scan rows and cage weigh rows for one time window and merges them into a single
 * timeline. Weigh rows derive from scan rows and add a tray tare and a gross weight, so both kinds
 * fit one sequence sorted by scan time. Each weigh row can also work out its own net weight.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Yummy.Picking; 

public record CageScanPacket (DateTime StartTime, DateTime EndTime,
                                    IEnumerable<CageScanDisplay> CageScans,
                                    IEnumerable<CageWeighDisplay> CageWeighs) {

    public IEnumerable<ICageScan> GetScans() {

        // A null sequence counts as empty, so a packet with only scans or only weighs still
        // returns its rows.
        var scans =CageScans ?? Array.Empty<CageScanDisplay>(); 
        var weight =CageWeighs ?? Array.Empty<CageWeighDisplay>(); 

        var allScans = new List<ICageScan>( scans.Count() + weight.Count());
        // OrderBy is stable, so when a scan and a weigh share the same ScannedAt, the scan stays
        // ahead of the weigh.
        allScans.AddRange( scans.Concat(weight).OrderBy(a=> a.ScannedAt));
        return allScans; 
    }
    
}


 public record CageScanDisplay ( int CageScanId, Guid CageScanGuid, int CageNumber, string PetName, int CageTypeId, string CageTypeName,
                            DateTimeOffset ScannedAt, string StationName, string LocationName, string BlockName,
                            string Status, string TrayTypeName, string TrayContainerName,
                            string DivisionCode, string DivisionName, int FillCount, int FillCapacity, decimal CageWeight, decimal? FruitWeight, string ContainerName,DateTimeOffset ModifiedAt, string Modifier)
                            :ICageScan;

public record CageWeighDisplay(int CageScanId, Guid CageScanGuid, int CageNumber, string PetName, int CageTypeId, string CageTypeName,
    DateTimeOffset ScannedAt, string StationName, string LocationName, string BlockName,
    string Status, string TrayTypeName, string TrayContainerName,
    string DivisionCode, string DivisionName, int FillCount, int FillCapacity, decimal CageWeight, decimal? FruitWeight, string ContainerName, decimal EmptyTrayWeight, decimal GrossWeight, DateTimeOffset ModifiedAt, string Modifier)
    : CageScanDisplay(CageScanId, CageScanGuid, CageNumber, PetName, CageTypeId, CageTypeName, ScannedAt, StationName, LocationName, BlockName, Status, TrayTypeName, TrayContainerName, DivisionCode, DivisionName, FillCount, FillCapacity, CageWeight, FruitWeight, ContainerName, ModifiedAt, Modifier) {
    public decimal EmptyTrayWeight { get; init; } = EmptyTrayWeight;
    public decimal GrossWeight { get; init; } = GrossWeight;

    public decimal GetNetWeight() {
        // Takes the cage weight and one empty tray per filled slot off the gross weight. For
        // example, gross 50, cage 10, FillCount 4 and tray 1.5 give 50 − 10 − 6 = 34. Nothing
        // stops the result from going negative.
        return GrossWeight - CageWeight - (FillCount * EmptyTrayWeight);
    }
}
