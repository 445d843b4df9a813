/*
 * Event recording a deleted tray preset, made by DeleteATrayPresetCommand.Accept under a new Guid;
 * it reports stream 50 and Envelop passes no extra id.
 */
using System;
using Yummy.Types;

namespace Yummy.Packing;

public class TrayPresetDeletedEvent : IYummyEvent
{
    public TrayPresetDeletedEvent(Guid id, PalletTrayPreset preset)
    {
        this.id = id;
        this.preset = preset;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<TrayPresetDeletedEvent>.Create(this, orgCode, username, stationName);
    }

    public int EventStream => 50;

    readonly Guid id;
    public Guid Id => id;
    readonly PalletTrayPreset preset;
    public PalletTrayPreset Preset => preset;
}
