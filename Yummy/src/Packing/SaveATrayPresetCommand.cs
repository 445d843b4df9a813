/*
 * Command to save a tray preset; it mirrors DeleteATrayPresetCommand, carrying the whole preset
 * object.
 */
using System;
using Yummy.Types;

namespace Yummy.Packing;

public class SaveATrayPresetCommand : IYummyCommand
{
    public SaveATrayPresetCommand(Guid id, PalletTrayPreset preset)
    {
        this.id = id;
        this.preset = preset;
    }

    /// <summary>
    /// The saved event gets a fresh Guid rather than this command's Id, and holds the same preset
    /// reference.
    /// </summary>
    public TrayPresetSavedEvent Accept()
    {
        return new TrayPresetSavedEvent(Guid.NewGuid(), preset);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<SaveATrayPresetCommand>.Create(this, orgCode, username, stationName);
    }

    private readonly Guid id;
    public Guid Id => id;
    private readonly PalletTrayPreset preset;
    public PalletTrayPreset Preset => preset;
}
