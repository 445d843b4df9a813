/*
 * Holds one unit's pick and storage times, division, source location, fields text, cultivar and
 * optional cage, net weight and tray count. Every value is set only through the constructor.
 * SyncSequenceId, PackTime and BatchNumber are nullable, so a unit can exist without a pack time
 * or batch. BatchNumber holds an int, not a Guid.
 */
using System;

namespace Yummy.Packing;

public class BatchUnit
{
    public BatchUnit(int? syncSequenceId, int batchUnitNumber, DateTimeOffset pickDate, DateTimeOffset storageDate, string divisionCode, int sourceLocationId, string fields, Guid? cultivarGuid, int? cage, double? netWeight, int? trayCount, DateTimeOffset? packTime, int? batchNumber)
    {
        SyncSequenceId = syncSequenceId;
        BatchUnitNumber = batchUnitNumber;
        PickDate = pickDate;
        StorageDate = storageDate;
        DivisionCode = divisionCode;
        SourceLocationId = sourceLocationId;
        Fields = fields;
        CultivarGuid = cultivarGuid;
        Cage = cage;
        NetWeight = netWeight;
        TrayCount = trayCount;
        PackTime = packTime;
        BatchNumber = batchNumber;
    }

    public int? SyncSequenceId { get; private set; }
    public int BatchUnitNumber { get; private set; }
    public DateTimeOffset PickDate { get; private set; }
    public DateTimeOffset StorageDate { get; private set; }
    public string DivisionCode { get; private set; }
    public int SourceLocationId { get; private set; }
    public string Fields { get; private set; }
    public Guid? CultivarGuid { get; private set; }
    public int? Cage{ get; private set; }
    public double? NetWeight { get; private set; } 
    public int? TrayCount { get; private set; }
    public DateTimeOffset? PackTime { get; private set; }
    public int? BatchNumber { get; private set; }
}
