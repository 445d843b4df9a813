/*
 * Represents a request to record an STP final update for a supplied StpHistory. It mirrors the
 * create command, but its event carries this command's Id.
 */
using ProtoBuf;
using System;
using Yummy.Types;

namespace Yummy.Payroll
{
  /// <summary>
  /// SkipConstructor skips the constructor when protobuf deserializes. AllFields picks up the
  /// backing fields of the private-set properties.
  /// </summary>
  [ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
  public class CreateStpFinalUpdateCommand : IYummyCommand
  {
    public Guid Id
    {
      get;
      private set;
    }

    public StpHistory StpRecord
    {
      get;
      private set;
    }

    public CreateStpFinalUpdateCommand(Guid id, StpHistory stpRecord)
    {
      Id = id;
      StpRecord = stpRecord;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
      // The envelope is keyed by the record's Guid, so StpRecord must be non-null here.
      return Envelope<CreateStpFinalUpdateCommand>.Create(this, orgCode, username, stationName, StpRecord.Guid);
    }

    public StpFinalUpdateCreatedEvent Accept()
    {
      // Unlike the create command, the event reuses this command's Id instead of generating a new
      // Guid.
      return new StpFinalUpdateCreatedEvent(Id, StpRecord.Guid, StpRecord.TradingName, StpRecord.BmsId);
    }
  }
}
