/*
 * Records one tray used in a pick record, as a protobuf-net contract with tags 1 to 7, and checks
 * whether requested tray numbers show up in recent tray history inside a per-tray time window. The
 * block overload turns a cultivar into a division code and passes it on. The core overload keeps
 * only the trays whose definition sets a window, then matches history against them, taking at most
 * one record per tray.
 */
using ProtoBuf;
using Yummy.Agronomy;
using Yummy.List;

namespace Yummy.Picking;

[ProtoContract]
public class PickTray
{
    private PickTray()
    {
    }

    public PickTray(int? pickTrayId, Guid pickTrayGuid, Guid pickRecordGuid, int employeeId, DateTimeOffset pickedAt, int trayNumber, float emptyWeight)
    {
        this.PickTrayId = pickTrayId;
        this.PickTrayGuid = pickTrayGuid;
        this.PickRecordGuid = pickRecordGuid;
        this.EmployeeId = employeeId;
        this.PickedAt = pickedAt;
        this.TrayNumber = trayNumber;
        this.EmptyWeight = emptyWeight;
    }

    [ProtoMember(1)]
    public int? PickTrayId { get; private set; }

    [ProtoMember(2)]
    public Guid PickTrayGuid { get; private set; }

    [ProtoMember(3)]
    public Guid PickRecordGuid { get; private set; }

    [ProtoMember(4)]
    public int EmployeeId { get; private set; }

    [ProtoMember(5)]
    public DateTimeOffset PickedAt { get; private set; }

    [ProtoMember(6)]
    public int TrayNumber { get; private set; }

    [ProtoMember(7)]
    public float EmptyWeight { get; private set; }

    /// <summary>
    /// Uses the division code of the first cultivar whose Guid matches the block's. It stays null
    /// when cultivars are null or empty, when block is null, or when nothing matches.
    /// </summary>
    public static (bool Detected, IEnumerable<PickTray> Sources) DetectTheft(IEnumerable<PickTray> trayHistory, IEnumerable<TrayDefinition> definitions, IEnumerable<Cultivar>? cultivars, Block? block, IEnumerable<int> trays)
    {
        string? cult = null;
        if (cultivars != null && cultivars.Count() > 0 && block != null)
        {
			cult = cultivars.FirstOrDefault(a => a.CultivarGuid == block.CultivarGuid)?.DivisionCode;
        }
        return DetectTheft(trayHistory, definitions, cult, trays);
    }

    public static (bool Detected, IEnumerable<PickTray> Sources) DetectTheft(IEnumerable<PickTray> trayHistory, IEnumerable<TrayDefinition> definitions, string? divisionCode, IEnumerable<int> trayNumbers)
    {
        var sources = new List<PickTray>();
        var enabledTrays = new List<(int TrayNumber, int TheftMinutes)>();
        foreach (var _tray in trayNumbers)
        {
            var def = TrayDefinition.FromTrayNumber(_tray, definitions, divisionCode);
            if (def == null)
            {
                continue;
            }
            if (def.PossibleTheftMinutes != null)
            {
                enabledTrays.Add((_tray, def.PossibleTheftMinutes.Value));
            }
        }
        // When no tray has a window, history is never scanned and the result is false with an
        // empty list.
        if (enabledTrays.Count() == 0)
        {
            return (false, sources);
        }
        foreach (var record in trayHistory)
        {
            for (var i = 0; i < enabledTrays.Count; i++)
            {
                var enabled = enabledTrays[i];
                if (record.TrayNumber != enabled.TrayNumber)
                {
                    continue;
                }
                // Compares the absolute age against now, so a timestamp ahead of now also counts.
                // For example, with a 30-minute window, a record picked 12 minutes ago is taken
                // because 12 < 30, while one picked 30 or more minutes ago is skipped.
                if (Math.Abs((DateTimeOffset.Now - record.PickedAt).TotalMinutes) >= enabled.TheftMinutes)
                {
                    continue;
                }
                sources.Add(record);
                // Dropping the matched tray keeps only the first matching record in history order
                // for each tray. The i-- keeps the index on the entry that shifted into slot i.
                enabledTrays.RemoveAt(i);
                i--;
            }
        }
        return (sources.Count > 0, sources);
    }
}
