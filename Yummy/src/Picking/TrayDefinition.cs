#nullable enable

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Yummy.List;

namespace Yummy.Picking;

/// <summary>
/// A picking container type: the tray numbers RangeStart..RangeEnd of one division are this kind
/// of container. Columns as in the client database table TrayDefinition.
/// </summary>
public class TrayDefinition
{
    public TrayDefinition() { }

    public TrayDefinition(int id, int rangeStart, int rangeEnd, string description, string payslipDesc, float emptyWeight, bool isRubbish,
        float? maxWeight, int? trayType, int? possibleTheftMinutes, decimal? fruitWeight, string divisionCode, string? containerName, bool archived)
    {
        Id = id;
        RangeStart = rangeStart;
        RangeEnd = rangeEnd;
        Description = description;
        PayslipDesc = payslipDesc;
        EmptyWeight = emptyWeight;
        IsRubbish = isRubbish;
        MaxWeight = maxWeight;
        TrayType = trayType;
        PossibleTheftMinutes = possibleTheftMinutes;
        FruitWeight = fruitWeight;
        DivisionCode = divisionCode;
        ContainerName = containerName;
        Archived = archived;
    }

    public int Id { get; set; }
    public int RangeStart { get; set; }
    public int RangeEnd { get; set; }
    public string Description { get; set; } = "";
    public string PayslipDesc { get; set; } = "";
    public float EmptyWeight { get; set; }
    public bool IsRubbish { get; set; }
    public float? MaxWeight { get; set; }
    /// <summary>Punnet type id of the inner units, when the container holds punnets.</summary>
    public int? TrayType { get; set; }
    public int? PossibleTheftMinutes { get; set; }
    public decimal? FruitWeight { get; set; }
    public string DivisionCode { get; set; } = "";
    [NotMapped] public string? ContainerName { get; set; }
    [NotMapped] public bool Archived { get; set; }

    public bool Contains(int trayNumber) => trayNumber >= RangeStart && trayNumber <= RangeEnd;

    /// <summary>
    /// The definition whose range holds the tray number; with a division code, only that
    /// division's (or a division-less) definition.
    /// </summary>
    public static TrayDefinition? FromTrayNumber(int trayNumber, IEnumerable<TrayDefinition> definitions, string? divisionCode = null)
    {
        var inRange = definitions.Where(a => a.Contains(trayNumber));
        if (divisionCode == null)
            return inRange.FirstOrDefault();
        return inRange.FirstOrDefault(a => a.DivisionCode == divisionCode)
            ?? inRange.FirstOrDefault(a => string.IsNullOrEmpty(a.DivisionCode));
    }

    /// <summary>
    /// Like FromTrayNumber, but falls back to any definition of the tray number when the division
    /// has none.
    /// </summary>
    public static TrayDefinition? GetDefinition(int trayNumber, string? divisionCode, IEnumerable<TrayDefinition> definitions)
        => FromTrayNumber(trayNumber, definitions, divisionCode) ?? FromTrayNumber(trayNumber, definitions);

    public static bool IsRubbishContainer(int trayNumber, string? divisionCode, IEnumerable<TrayDefinition> definitions)
        => GetDefinition(trayNumber, divisionCode, definitions)?.IsRubbish ?? false;

    /// <summary>
    /// Outer and inner container names of a tray number. HasInner is true when the container holds
    /// punnets (TrayType names a punnet type): then the names are the punnet type's outer and inner
    /// container names. Otherwise both names are the container's own name (full: Description,
    /// else PayslipDesc).
    /// </summary>
    public static (string OuterName, bool HasInner, string InnerName) GetFullContainerNames(int trayNumber, string? divisionCode,
        IEnumerable<TrayDefinition> definitions, IEnumerable<PunnetType> punnetTypes, IEnumerable<Division> divisions, bool full = false)
    {
        var def = GetDefinition(trayNumber, divisionCode, definitions);
        if (def == null)
            return ("Unknown container", false, "Unknown container");
        var name = def.ContainerName ?? (full ? def.Description : def.PayslipDesc);
        var punnetType = def.TrayType == null ? null : punnetTypes.FirstOrDefault(p => p.PunnetTypeId == def.TrayType);
        if (punnetType == null)
            return (name, false, name);
        return (punnetType.OuterContainerName ?? name, true, punnetType.InnerContainerName ?? punnetType.Description);
    }
}
