/*
 * Command to update a contractor, holding its id and the contractor data. Accept turns it into a
 * ContractorUpdatedEvent with the same two values, and Envelop wraps it for sending.
 */
using ProtoBuf;
using Yummy.Types;

namespace Yummy.Contractors;

/// <summary>
/// protobuf-net serialises both private fields and bypasses the constructor when deserialising.
/// </summary>
[ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
public class UpdateContractorCommand:IYummyCommand
{
    private readonly Guid id;
    private readonly Contractor contractor;

    public UpdateContractorCommand(Guid id, Contractor contractor)
    {
        this.id = id;
        this.contractor = contractor;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<UpdateContractorCommand>.Create(this, orgCode, username, stationName);
    }

    public ContractorUpdatedEvent Accept()
    {
        return new ContractorUpdatedEvent(this.id, this.contractor);
    }

    public Guid Id => this.id;

    public Contractor Contractor => this.contractor;
    
    public int EventStream => 20;
}
