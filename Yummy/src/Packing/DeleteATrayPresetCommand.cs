/*
 * Command to delete a tray preset, carried as the whole preset object; Accept produces the deleted
 * event for it.
 */
using System;
using Yummy.Types;

namespace Yummy.Packing;

public class DeleteATrayPresetCommand : IYummyCommand
{
    public DeleteATrayPresetCommand(Guid id, PalletTrayPreset preset)
    {
        this.id = id;
        this.preset = preset;
    }

    /// <summary>
    /// The event gets a fresh Guid, not this command's Id, and Envelop passes no id beyond org,
    /// user and station.
    /// </summary>
    public TrayPresetDeletedEvent Accept()
    {
        return new TrayPresetDeletedEvent(Guid.NewGuid(), preset);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<DeleteATrayPresetCommand>.Create(this, orgCode, username, stationName);
    }

    private readonly Guid id;

    public Guid Id => id;

    private readonly PalletTrayPreset preset;
    public PalletTrayPreset Preset => preset;
}
