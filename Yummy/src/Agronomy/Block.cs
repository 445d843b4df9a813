/*
 * Holds one version of a field block in a protobuf contract numbered 1 to 12: its BlockId and
 * FieldNumber, an effective date with an optional expiry date, and its rows. CultivarName is left
 * out of the contract and is filled in afterwards by NameCultivar from a cultivar list. The static
 * date helpers pass the blocks to YummyEffectiveDateUtil with selectors for EffectiveDate,
 * FieldNumber as the key, and ExpiryDate, so all date logic runs in that utility.
 */
using ProtoBuf;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Agronomy;

[ProtoContract]
public class Block
{
    /// <summary>
    /// Parameterless path for the serializer to create an instance; Rows starts as an empty list so
    /// it is non-null before any row entries are read.
    /// </summary>
    private Block()
    {
        Rows = new List<BlockRow>();
    }

    public Block(
        int blockId, int fieldNumber, string? name, DateTime effectiveDate,
        DateTime? expiryDate, int locationId, Guid cultivarGuid,
        int? plantCount, DateTime? plantedAt, Guid? growerId,
        float? area, IEnumerable<BlockRow>? rows = null)
    {
        BlockId = blockId;
        FieldNumber = fieldNumber;
        Name = name;
        EffectiveDate = effectiveDate;
        ExpiryDate = expiryDate;
        LocationId = locationId;
        CultivarGuid = cultivarGuid;
        PlantCount = plantCount;
        PlantedAt = plantedAt;
        GrowerId = growerId;
        Area = area;
        // ToList copies the caller's rows into a new list, so later changes to that sequence do
        // not reach this block; a null argument yields an empty list.
        Rows = rows?.ToList() ?? new List<BlockRow>();
    }

    [ProtoMember(1)]
    public int BlockId { get; private set;}
    [ProtoMember(2)]
    public int FieldNumber { get; private set;}
    [ProtoMember(3)]
    public string? Name { get; private set;}
    [ProtoMember(4)]
    public DateTime EffectiveDate { get; private set;}
    [ProtoMember(5)]
    public DateTime? ExpiryDate { get; private set;}
    [ProtoMember(6)]
    public int LocationId { get; private set;}
    [ProtoMember(7)]
    public Guid CultivarGuid { get; private set;}
    [ProtoMember(8)]
    public int? PlantCount { get; private set;}
    [ProtoMember(9)]
    public DateTime? PlantedAt { get; private set;}
    [ProtoMember(10)]
    public Guid? GrowerId { get; private set;}
    [ProtoMember(11)]
    public float? Area { get; private set;}

    /// <summary>
    /// Not serialized, so it stays null after construction or deserialization until NameCultivar
    /// runs.
    /// </summary>
    [ProtoIgnore]
    public string? CultivarName { get; private set; }

    [ProtoIgnore]
    public string DisplayName => GetDisplayName(Name, FieldNumber);

    [ProtoMember(12)]
    public IEnumerable<BlockRow> Rows { get; private set; }

    /// <summary>
    /// Takes the first cultivar whose guid equals CultivarGuid; with no match, including an empty
    /// list, the name becomes "unknown" rather than null.
    /// </summary>
    public void NameCultivar(IEnumerable<Cultivar> cults)
    {
        var cult = cults.FirstOrDefault(a => a.CultivarGuid == CultivarGuid);
        CultivarName = cult == null ? "unknown" : cult.Description;
    }

    /// <summary>
    /// Equality uses only BlockId and FieldNumber, so two blocks that differ in dates, name or rows
    /// still compare equal; the exact-type check makes an instance of a derived type unequal to a
    /// Block.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        var block = (Block)obj;
        return BlockId == block.BlockId && FieldNumber == block.FieldNumber;
    }

    /// <summary>
    /// Mixes the same two fields as Equals, so equal blocks always share a hash; the
    /// multiply-and-add steps wrap on overflow in an unchecked context, which is the C# default.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = -2078628104;
        hash = (hash * -1521134295) + BlockId.GetHashCode();
        hash = (hash * -1521134295) + FieldNumber.GetHashCode();
        return hash;
    }

    /// <summary>
    /// Null or empty names fall back to the field number: (null, 7) gives "Field 7", while
    /// ("North", 7) gives "North".
    /// </summary>
    public static string GetDisplayName(string? name, int fieldNumber)
    {
        if (!string.IsNullOrEmpty(name))
        {
            return name;
        }

        return $"Field {fieldNumber}";
    }

    /// <summary>
    /// Returns null when no block has the id; if several blocks share it, the first in sequence
    /// order supplies the name.
    /// </summary>
    public static string? GetDisplayName(int blockId, IEnumerable<Block> blocks)
    {
        var block = blocks.Where(a => a.BlockId == blockId).FirstOrDefault();
        if (block == null)
        {
            return null;
        }

        return GetDisplayName(block.Name, block.FieldNumber);
    }

    public static IEnumerable<(Block Block, DateTime? ExpiryDate)> MatchExpiry(IEnumerable<Block> blocks)
    {
        return YummyEffectiveDateUtil.MatchExpiryDates(blocks,
                                                       a => a.EffectiveDate,
                                                       a => a.FieldNumber,
                                                       a => a.ExpiryDate);
    }

    public static IEnumerable<Block> FindActiveOnDate(IEnumerable<Block> blocks, DateTime asOfDate)
    {
        return YummyEffectiveDateUtil.FindItemsEffectiveOnDate(blocks,
                                                               asOfDate,
                                                               a => a.EffectiveDate,
                                                               a => a.FieldNumber,
                                                               a => a.ExpiryDate);
    }

    /// <summary>
    /// Same selectors as FindActiveOnDate, with the period bounds passed through unchanged.
    /// </summary>
    public static IEnumerable<Block> FindActiveDuringPeriod(IEnumerable<Block> blocks, DateTime periodStart, DateTime periodEnd)
    {
        return YummyEffectiveDateUtil.FindItemsActiveDuringPeriod(blocks,
                                                                  periodStart,
                                                                  periodEnd,
                                                                  a => a.EffectiveDate,
                                                                  a => a.FieldNumber,
                                                                  a => a.ExpiryDate);
    }

    public static IEnumerable<Block> FindActiveSince(IEnumerable<Block> blocks, DateTime since)
    {
        return YummyEffectiveDateUtil.FindItemsActiveSince(blocks,
                                                           since,
                                                           a => a.EffectiveDate,
                                                           a => a.FieldNumber,
                                                           a => a.ExpiryDate);
    }
}
