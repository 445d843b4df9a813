/*
 * Protobuf-net contract that mirrors Block for serialization and converts in both directions.
 * FromReal copies every scalar from a Block and then converts its rows to BlockRowDto through
 * SetRows. ToReal turns the rows back with each row's own ToReal and passes everything to the
 * Block constructor. Both paths replace a null row collection with an empty list, so neither Rows
 * nor the rebuilt Block's rows are ever null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace Yummy.Agronomy;

[ProtoContract]
public class BlockDto
{
    /// <summary>
    /// The ProtoMember numbers are the field tags on the wire. Changing or reusing one stops
    /// earlier serialized data from mapping to the same property.
    /// </summary>
    [ProtoMember(1)]
    public int BlockId { get; private set; }
    [ProtoMember(2)]
    public int FieldNumber { get; private set; }
    [ProtoMember(3)]
    public string Name { get; private set; }
    [ProtoMember(4)]
    public DateTime EffectiveDate { get; private set; }
    [ProtoMember(5)]
    public DateTime? ExpiryDate { get; private set; }
    [ProtoMember(6)]
    public int LocationId { get; private set; }
    [ProtoMember(7)]
    public Guid CultivarGuid { get; private set; }
    [ProtoMember(8)]
    public int? PlantCount { get; private set; }
    [ProtoMember(9)]
    public DateTime? PlantedAt { get; private set; }
    [ProtoMember(10)]
    public Guid? GrowerId { get; private set; }
    [ProtoMember(11)]
    public float? Area { get; private set; }
    [ProtoMember(12)]
    public IEnumerable<BlockRowDto> Rows { get; private set; }

    /// <summary>
    /// Protobuf-net requires a parameterless constructor, or it worries
    /// </summary>
    private BlockDto()
    {
        // Any instance built through this constructor starts with an empty row list rather than
        // null.
        Rows = new List<BlockRowDto>();
    }

    public BlockDto(int blockId, int fieldNumber, string name, DateTime effectiveDate, DateTime? expiryDate, int locationId, Guid cultivarGuid,  int? plantCount, DateTime? plantedAt, Guid? growerId, float? area)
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
    }

    /// <summary>
    /// The rows are copied into a new list. A null argument gives an empty list, so Rows never
    /// becomes null through this method.
    /// </summary>
    public void SetRows(IEnumerable<BlockRowDto> rows)
    {
        List<BlockRowDto> list = rows?.ToList() ?? null;
        list ??= new List<BlockRowDto>();
        Rows = list;
    }

    public Block ToReal()
    {
        // Each BlockRowDto is converted with its own ToReal. If Rows is null the block gets an
        // empty list, so Block always receives a non-null collection.
        List<BlockRow> rows = Rows?.Select(row => row.ToReal()).ToList() ?? null;
        rows ??= new List<BlockRow>();
        return new Block(BlockId, FieldNumber, Name, EffectiveDate, ExpiryDate, LocationId, CultivarGuid, PlantCount, PlantedAt, GrowerId, Area, rows);
    }

    public static BlockDto FromReal(Block b)
    {

        BlockDto d = new BlockDto(b.BlockId, b.FieldNumber, b.Name, b.EffectiveDate, b.ExpiryDate, b.LocationId, b.CultivarGuid, b.PlantCount, b.PlantedAt, b.GrowerId, b.Area);
        // The rows are converted before SetRows is called, so the DTO holds a materialized list
        // and not a lazy view over the Block's rows.
        List<BlockRowDto> rowsDto = b.Rows.Select(row => BlockRowDto.FromReal(row)).ToList();
        d.SetRows(rowsDto);

        return d;
    }
}
