/*
 * Carries a request to replace one warning type with another, holding both the old and the new
 * value. Accept turns it into a WarningTypeEditedEvent, and Envelop wraps it with org code,
 * username and station.
 */
using System;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Performance;

public class EditWarningTypeCommand : IYummyCommand
{
    private readonly WarningType oldWarningType;
    private readonly WarningType newWarningType;
    public Guid Id { get; }

    public WarningType OldWarningType => oldWarningType;

    public WarningType NewWarningType => newWarningType;

    public EditWarningTypeCommand(Guid id, WarningType oldWarningType, WarningType newWarningType)
    {
        Id = id;
        this.oldWarningType = oldWarningType;
        this.newWarningType = newWarningType;
    }

    public WarningTypeEditedEvent Accept()
    {
        // Old and new values pass through in the same order, and the event shares the command's
        // Id.
        return new WarningTypeEditedEvent(Id, oldWarningType, newWarningType, (int)EventStreams.Performance);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<EditWarningTypeCommand>.Create(this, orgCode, username, stationName, Id);
    }
}
