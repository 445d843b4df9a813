using System;
using Yummy.Hardware;

namespace Yummy.Picking;

/// <summary>
/// A picking team's tag: team id, location and tag sequence number. The label is the team id and
/// the location id in 2 base-62 digits each, then the sequence in 4, each zero-padded.
/// </summary>
public class TeamTag
{
    public TeamTag(int teamId, int locationId, int? sequence)
    {
        TeamId = teamId;
        LocationId = locationId;
        Sequence = sequence;
    }

    public int TeamId { get; private set; }

    public int LocationId { get; private set; }

    public int? Sequence { get; private set; }

    public static Scancode MakeTeamTagLabel(int teamId, int locationId, int sequence)
    {
        if (teamId < 0 || teamId >= 62 * 62) throw new OverflowException($"MakeTeamTagLabel: TeamId ({teamId}) too large to fit into barcode format!");
        if (locationId < 0 || locationId >= 62 * 62) throw new OverflowException($"MakeTeamTagLabel: LocationId ({locationId}) too large to fit into barcode format!");
        if (sequence < 0 || sequence >= Math.Pow(62, 4)) throw new OverflowException($"MakeTeamTagLabel: Sequence ({sequence}) too large to fit into barcode format!");
        return new Scancode(BarcodeType.TeamTag,
            Base62.ToString62(teamId).PadLeft(2, '0') + Base62.ToString62(locationId).PadLeft(2, '0') + Base62.ToString62(sequence).PadLeft(4, '0'));
    }
}
