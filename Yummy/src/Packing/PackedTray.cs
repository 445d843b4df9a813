/*
 * Defines the serialized record of one packed tray and a display view model that adds resolved
 * punnet, cultivar and grade names plus a printed tray label. It also defines an extension that
 * builds the view model from the record. ToVM copies the identifiers across, resolves each
 * description by taking the first matching entry in the supplied lookup lists, and chooses between
 * two label formats with a flag.
 */
using ProtoBuf;

namespace Yummy.Packing;


[ProtoContract()]
public class PackedTray
{
    PackedTray() { }// to allow ProtoBuf to deserialize

    /// <summary>
    /// Every optional detail is nullable, so a tray can be recorded before its cultivar, grading,
    /// payslip, pallet, batch or location is known.
    /// </summary>
    public PackedTray(Guid packingTrayId, int employeeId, DateTime packedAt, string stationName, int punnetTypeId, int? sequenceNumber, Guid? cultivarId, int? gradingId, int? payslipId, int? sequenceId, int? centralPalletNumber, Guid? batchNumberGuid, int? locationId)
    {
        PackingTrayId = packingTrayId;
        EmployeeId = employeeId;
        PackedAt = packedAt;
        StationName = stationName;
        PunnetTypeId = punnetTypeId;
        SequenceNumber = sequenceNumber;
        CultivarId = cultivarId;
        GradingId = gradingId;
        PayslipId = payslipId;
        SequenceId = sequenceId;
        CentralPalletNumber = centralPalletNumber;
        BatchNumberGuid = batchNumberGuid;
        LocationId = locationId;
    }

    /// <summary>
    /// Tags 1 to 13 identify fields on the wire. Existing numbers must stay fixed for stored data
    /// to keep deserializing.
    /// </summary>
    [ProtoMember(1)]
    public Guid PackingTrayId { get; private set; }
    [ProtoMember(2)]
    public int EmployeeId { get; private set; }
    [ProtoMember(3)]
    public DateTime PackedAt { get; private set; }
    [ProtoMember(4)]
    public string StationName { get; private set; }
    [ProtoMember(5)]
    public int PunnetTypeId { get; private set; }
    [ProtoMember(6)]
    public int? SequenceNumber { get; private set; }
    [ProtoMember(7)]
    public Guid? CultivarId { get; private set; }
    [ProtoMember(8)]
    public int? GradingId { get; private set; }
    [ProtoMember(9)]
    public int? PayslipId { get; private set; }
    [ProtoMember(10)]
    public int? SequenceId { get; private set; }
    [ProtoMember(11)]
    public int? CentralPalletNumber { get; private set; }
    [ProtoMember(12)]
    public Guid? BatchNumberGuid { get; private set; }
    [ProtoMember(13)]
    public int? LocationId { get; private set; }
}

/// <summary>
/// Has no protobuf attributes, so it is only built in memory by ToVM. Summarise groups these rows
/// on the PunnetType text rather than on the id.
/// </summary>
public class PackedTrayVM
{
    /// <summary>
    /// The string parameters take resolved descriptions rather than ids, and sequenceNo is stored
    /// as SequenceNumber.
    /// </summary>
    public PackedTrayVM(Guid packingTrayId, int employeeId, DateTime packedAt, string stationName, int punnetTypeId, int? sequenceNo, Guid? cultivarId, int? gradingId, int? payslipId, int? sequenceId, int? centralPalletNumber, string punnetType, string cultivar, string grade, string trayLabel, int? locationId)
    {
        PackingTrayId = packingTrayId;
        EmployeeId = employeeId;
        PackedAt = packedAt;
        StationName = stationName;
        PunnetTypeId = punnetTypeId;
        SequenceNumber = sequenceNo;
        CultivarId = cultivarId;
        GradingId = gradingId;
        PayslipId = payslipId;
        SequenceId = sequenceId;
        CentralPalletNumber = centralPalletNumber;
        PunnetType = punnetType;
        Cultivar = cultivar;
        Grade = grade;
        TrayLabel = trayLabel;
        LocationId = locationId;
    }

    public Guid PackingTrayId { get; private set; }
    public int EmployeeId { get; private set; }
    public DateTime PackedAt { get; private set; }
    public string StationName { get; private set; }
    public int PunnetTypeId { get; private set; }
    public int? SequenceNumber { get; private set; }
    public Guid? CultivarId { get; private set; }
    public int? GradingId { get; private set; }
    public int? PayslipId { get; private set; }
    public int? SequenceId { get; private set; }
    public int? CentralPalletNumber { get; private set; }
    public string PunnetType { get; private set; }
    public string Cultivar { get; private set; }
    public string Grade { get; private set; }
    public string TrayLabel { get; private set; }
    public int? LocationId { get; private set; }
}

public static class TrayPackingExtensions
{
    /// <summary>
    /// Each description comes from the first lookup entry whose id equals the tray's value, and is
    /// null when nothing matches. A null CultivarId or GradingId never equals a list entry's id, so
    /// the name stays null. The lists are scanned once per call, so converting many trays repeats
    /// every scan. The label comes from getLabel, which falls back to null instead of throwing.
    /// </summary>
    public static PackedTrayVM ToVM(this Yummy.Packing.PackedTray tray, IEnumerable<Yummy.List.FruitGrade> grades, IEnumerable<Yummy.List.PunnetType> punnets, IEnumerable<Yummy.List.Cultivar> cultivars, bool oldPackTrayLabels = false)
        => new PackedTrayVM(
            tray.PackingTrayId,
            tray.EmployeeId,
            tray.PackedAt,
            tray.StationName,
            tray.PunnetTypeId,
            tray.SequenceNumber,
            tray.CultivarId,
            tray.GradingId,
            tray.PayslipId,
            tray.SequenceId,
            tray.CentralPalletNumber,
            punnets.Where(a=>a.PunnetTypeId==tray.PunnetTypeId).Select(b=>b.Description).FirstOrDefault(),
            cultivars.Where(a=>a.CultivarGuid==tray.CultivarId).Select(b=>b.Description).FirstOrDefault(),
            grades.Where(a=>a.Id==tray.GradingId).Select(b=>b.Description).FirstOrDefault(),
            getLabel(tray, oldPackTrayLabels),
            tray.LocationId
        );

    /// <summary>
    /// A missing SequenceNumber is treated as 0. For example, employee 12 with no sequence produces
    /// the label for (12, 0). Any exception from either label maker is swallowed, so one bad tray
    /// gives a null TrayLabel instead of failing the whole conversion.
    /// </summary>
    static string? getLabel(Yummy.Packing.PackedTray tray, bool oldPackTrayLabels)
    {
        try
        {
            // Only the old format also encodes the punnet type. The default format uses just the
            // employee and the sequence.
            if (oldPackTrayLabels)
                return TrayLabelViewModel.MakeAPackTrayLabel34(tray.EmployeeId, tray.PunnetTypeId, tray.SequenceNumber.GetValueOrDefault(0)).Value;
            return Yummy.Work.WorkerTag.MakeWorkerTagLabel(tray.EmployeeId, tray.SequenceNumber.GetValueOrDefault(0)).Value;
        }
        catch
        {
            return null;
        }
    }
}
