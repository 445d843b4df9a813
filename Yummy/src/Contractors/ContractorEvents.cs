/*
 * Defines the events produced when the contractor commands and the employer STP command are
 * accepted. Each is a primary-constructor class whose properties return the captured parameters.
 * Each Envelop wraps the event in an envelope typed by its own class. All three report event
 * stream 20, the same stream as the commands.
 */
using Yummy.Types;

namespace Yummy.Contractors;

/// <summary>
/// Created by AddContractorCommand.Accept. NewContractorId is the number passed to Accept and is
/// not carried by the command.
/// </summary>
public class ContractorAddedEvent(Guid id, Contractor contractor, int newContractorId) : IYummyEvent
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<ContractorAddedEvent>.Create(this, orgCode, username, stationName);
    }

    public Guid Id => id;
    public Contractor Contractor => contractor;
    public int NewContractorId => newContractorId;
    public int EventStream => 20;
}

public class ContractorUpdatedEvent(Guid id, Contractor contractor) : IYummyEvent
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<ContractorUpdatedEvent>.Create(this, orgCode, username, stationName);
    }

    public Guid Id => id;
    public Contractor Contractor => contractor;
    public int EventStream => 20;
}

public class EmployerSTPEnabledEvent(
    Guid id,
    int employerId,
    string abn,
    string employerName,
    string tradingName
) : IYummyEvent
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<EmployerSTPEnabledEvent>.Create(this, orgCode, username, stationName);
    }

    public Guid Id => id;
    public int EmployerId => employerId;
    public string ABN => abn;
    public string EmployerName => employerName;
    public string TradingName => tradingName;
    public int EventStream => 20;
}
