/*
 * Mutable transfer shape for a packing tray with public setters and a parameterless constructor.
 * Unlike PackedTray, it carries cultivar and grading as required values and adds a size and a
 * pallet number.
 */
using ProtoBuf;

namespace Yummy.Packing;

public class PackingTrayDto
{
    public PackingTrayDto(){}
    
    public Guid PackingTrayId { get; set; }
    public int EmployeeId { get; set; }
    public DateTime PacketAt { get; set; }
    public string StationName { get; set; }
    public int PunnetTypeId { get; set; }
    public int? SequenceNumber { get; set; }
    public Guid CultivarId { get; set; }
    public int GradingId { get; set; }
    public string Size { get; set; }
    public int? PayslipId { get; set; }
    public int? PalletNumber { get; set; }
    public int? LocationId { get; set; }
}
