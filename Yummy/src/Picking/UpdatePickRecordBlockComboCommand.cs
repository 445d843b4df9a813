/*
 * Carries a request to set a pick record's block, with an optional row and cell, as an immutable
 * command. Accept turns it into the matching updated event with the same id and values, and
 * Envelop wraps the command itself keyed by the pick record's Guid.
 */
using System;
using Yummy.Types;

namespace Yummy.Picking;

public class UpdatePickRecordBlockComboCommand : IYummyCommand
{
    private readonly Guid id;
    private readonly Guid pickRecordGuid;
    private readonly int blockId;
    /// <summary>
    /// Row and cell may be null, meaning none was given, and Accept passes them to the event
    /// unchanged.
    /// </summary>
    private readonly int? rowId;
    private readonly int? cellId;

    public UpdatePickRecordBlockComboCommand(Guid id, Guid pickRecordGuid, int blockId, int? rowId, int? cellId)
    {
        this.id = id;
        this.pickRecordGuid = pickRecordGuid;
        this.blockId = blockId;
        this.rowId = rowId;
        this.cellId = cellId;
    }

    public Guid Id => id;
    public Guid PickRecordGuid => pickRecordGuid;
    public int BlockId => blockId;
    public int? RowId => rowId;
    public int? CellId => cellId;

    public PickRecordBlockComboUpdatedEvent Accept()
    {
        return new PickRecordBlockComboUpdatedEvent(id, pickRecordGuid, blockId, rowId, cellId);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<UpdatePickRecordBlockComboCommand>.Create(
            this, orgCode, username, stationName, pickRecordGuid);
    }
}
