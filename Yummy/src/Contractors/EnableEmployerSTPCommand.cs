/*
 * Command to enable STP for an employer, holding the employer id, ABN, employer name and trading
 * name. Accept copies these unchanged into an EmployerSTPEnabledEvent with the same id, on stream
 * 20.
 */
using ProtoBuf;
using Yummy.Types;

namespace Yummy.Contractors;

[ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
public class EnableEmployerSTPCommand(
    Guid id,
    int employerId,
    string abn,
    string employerName,
    string tradingName) : IYummyCommand
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<EnableEmployerSTPCommand>.Create(this, orgCode, username, stationName);
    }

    public EmployerSTPEnabledEvent Accept()
    {
        return new EmployerSTPEnabledEvent(id, employerId, abn, employerName, tradingName);
    }

    public Guid Id => id;
    public int EmployerId => employerId;
    public string ABN => abn;
    public string EmployerName => employerName;
    public string TradingName => tradingName;
    public int EventStream => 20;
}
