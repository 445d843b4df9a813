/*
 * Names a pallet tray preset by punnet type id, grade and size text, plus an optional cultivar and
 * quantity. The public constructor sets every property. The private parameterless one leaves every
 * property at its default: null for strings and nullables, zero for PunnetTypeId.
 */
using System;

namespace Yummy.Packing;

public class PalletTrayPreset
{
    private PalletTrayPreset()
    {

    }

    public PalletTrayPreset(string presetName, int punnetTypeId, string grade, string size, Guid? cultivarGuid, int? quantity)
    {
        PresetName = presetName;
        PunnetTypeId = punnetTypeId;
        Grade = grade;
        Size = size;
        CultivarGuid = cultivarGuid;
        Quantity = quantity;
    }

    public string PresetName { get; private set; }
    public int PunnetTypeId { get; private set; }
    public string Grade { get; private set; }
    public string Size { get; private set; }
    public Guid? CultivarGuid { get; private set; }
    public int? Quantity { get; private set; }
}
