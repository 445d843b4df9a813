/*
 * Links a tray number to a weigh-in and a tray Guid for transfer. Unlike the other types, its
 * parameterless constructor is public, though its properties can still be set only from inside.
 */
using ProtoBuf;
using System;

namespace Yummy.Picking;

[ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
public class PickingWeighInTrayDto
{
    public PickingWeighInTrayDto() { }

    public PickingWeighInTrayDto(Guid weighInId, Guid weighInTrayId, int tray)
    {
        WeighInId = weighInId;
        WeighInTrayId = weighInTrayId;
        Tray = tray;
    }


    public Guid WeighInId { get; private set; }

    public Guid WeighInTrayId { get; private set; }

    public int Tray { get; private set; }
}
