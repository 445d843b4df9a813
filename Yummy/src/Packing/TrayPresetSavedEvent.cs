/*
 * Event recording a saved tray preset, made by SaveATrayPresetCommand.Accept under a new Guid;
 * like the deleted preset event it reports stream 50.
 */
using System;
using Yummy.Types;

namespace Yummy.Packing;

public class TrayPresetSavedEvent : IYummyEvent
{
    public TrayPresetSavedEvent(Guid id, PalletTrayPreset preset)
    {
        this.id = id;
        this.preset = preset;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<TrayPresetSavedEvent>.Create(this, orgCode, username, stationName);
    }

    readonly Guid id;
    public Guid Id => id;
    readonly PalletTrayPreset preset;
    public PalletTrayPreset Preset => preset;
    public int EventStream => 50;
}
