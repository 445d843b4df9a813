/*
 * Carries a request to add a warning type. Accept produces the matching WarningTypeAddedEvent, and
 * Envelop wraps the command with the caller's org code, username and station.
 */
using System;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Performance;

public class AddWarningTypeCommand : IYummyCommand
{
    private readonly WarningType warningType;
    public Guid Id { get; }

    public WarningType WarningType => warningType;

    public AddWarningTypeCommand(Guid id, WarningType warningType)
    {
        Id = id;
        this.warningType = warningType;
    }

    /// <summary>
    /// The event reuses the command's Id, so command and event share one identifier, and goes on
    /// the Performance stream.
    /// </summary>
    public WarningTypeAddedEvent Accept()
    {
        return new WarningTypeAddedEvent(Id, warningType, (int)EventStreams.Performance);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<AddWarningTypeCommand>.Create(this, orgCode, username, stationName, Id);
    }
}
