/*
 * Command asking for a contractor to be added. It can wrap itself in an envelope and, once
 * accepted, produce a ContractorAddedEvent carrying its id and contractor plus the contractor
 * number the caller assigns.
 */
using ProtoBuf;
using System;
using Yummy.Types;

namespace Yummy.Contractors;

/// <summary>
/// protobuf-net serialises every field, including the private readonly ones, and skips the
/// constructor when deserialising.
/// </summary>
[ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
public class AddContractorCommand:IYummyCommand
{
    private readonly Guid id;
    private readonly Contractor contractor;

    public AddContractorCommand(Guid id, Contractor contractor)
    {
        this.id = id;
        this.contractor = contractor;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<AddContractorCommand>.Create(this, orgCode, username, stationName);
    }

    public ContractorAddedEvent Accept(int newContractorId)
    {
        return new ContractorAddedEvent(this.id, this.contractor, newContractorId);
    }

    public Guid Id => this.id;

    public Contractor Contractor => this.contractor;
    
    public int EventStream => 20;
}
