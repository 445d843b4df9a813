/*
 * One recorded punnet scan: the raw scanned text, when and at which station it was read, the
 * employee, sequence and punnet type values, and whether it was flagged as a duplicate.
 */
namespace Yummy.Packing.PunnetScanning;

public class PunnetScan
{
    public PunnetScan(
        long? id,
        Guid punnetScanGuid,
        string scanData,
        int? employeeId,
        int? sequenceNumber,
        int? punnetTypeId,
        DateTimeOffset scanTime,
        string stationName,
        bool isDuplicate)
    {
        Id = id;
        PunnetScanGuid = punnetScanGuid;
        ScanData = scanData;
        EmployeeId = employeeId;
        SequenceNumber = sequenceNumber;
        PunnetTypeId = punnetTypeId;
        ScanTime = scanTime;
        StationName = stationName;
        IsDuplicate = isDuplicate;
    }

    /// <summary>
    /// Id is nullable, as are the employee, sequence and punnet type values, so a scan can be held
    /// with only its guid, raw ScanData, time and station.
    /// </summary>
    public long? Id { get; private set; }
    public Guid PunnetScanGuid { get; private set; }
    public string ScanData { get; private set; }
    public int? EmployeeId { get; private set; }
    public int? SequenceNumber { get; private set; }
    public int? PunnetTypeId { get; private set; }
    public DateTimeOffset ScanTime { get; private set; }
    public string StationName { get; private set; }
    public bool IsDuplicate { get; private set; }
}
