/*
 * Wraps a single Warning under an Id as an operation, which Envelop packages with org code,
 * username and station. The Warning is a public readonly field rather than a property.
 */
using System;
using Yummy.Types;

namespace Yummy.Performance;

public class PickerWarnedOperation : IYummyOperation
{
    private readonly Guid id;
    public Guid Id => id;
    public readonly Warning Warning;


    public PickerWarnedOperation(Guid id, Warning warning)
    {
        this.id = id;
        Warning = warning;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<PickerWarnedOperation>.Create(this, orgCode, username, stationName);
    }
}
