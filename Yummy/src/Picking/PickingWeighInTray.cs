/*
 * Records one tray on a weigh-in, linked by the weigh-in Guid and an optional integer weigh-in,
 * with its empty weight and a rubbish flag. The empty weight is taken as a float and stored as a
 * double. Protobuf-net numbers the public properties implicitly.
 */
using ProtoBuf;
using System;

namespace Yummy.Picking;

[ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
public class PickingWeighInTray
{
    private PickingWeighInTray() { }

    public PickingWeighInTray(Guid weighInTrayId, int id, Guid weighInId, int? weighIn, int tray, float emptyWeight, bool isRubbish)
    {
        WeignInTrayId = weighInTrayId;
        Id = id;
        WeighInId = weighInId;
        WeighIn = weighIn;
        Tray = tray;
        EmptyWeight = emptyWeight;
        IsRubbish = isRubbish;
    }


    public Guid WeignInTrayId { get; private set; }

    public int Id { get; private set; }

    public Guid WeighInId { get; private set; }

    public int? WeighIn { get; private set; }

    public int Tray { get; private set; }

    public double EmptyWeight { get; private set; }

    public bool IsRubbish { get; private set; }
}
