/*
 * Represents a request to create an STP record from a supplied StpHistory. Both the envelope and
 * the event are keyed by that record's Guid.
 */
using ProtoBuf;
using System;
using Yummy.Types;

namespace Yummy.Payroll
{
  /// <summary>
  /// SkipConstructor means protobuf deserialization builds the object without running the
  /// constructor. AllFields serializes the backing fields behind the private setters.
  /// </summary>
  [ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
  public class CreateStpCommand : IYummyCommand
  {
    public Guid Id
    {
      get; private set;
    }

    public StpHistory StpRecord
    {
      get; private set;
    }

    public CreateStpCommand(Guid id, StpHistory stpRecord)
    {
      Id = id;
      StpRecord = stpRecord;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
      // The envelope uses StpRecord.Guid instead of a fresh Guid, so StpRecord must be set before
      // Envelop is called.
      return Envelope<CreateStpCommand>.Create(this, orgCode, username, stationName, StpRecord.Guid);
    }

    public StpCreatedEvent Accept()
    {
      // The event gets a new Guid of its own, not this command's Id, and takes three values from
      // the record.
      return new StpCreatedEvent(Guid.NewGuid(), StpRecord.Guid, StpRecord.TradingName, StpRecord.BmsId);
    }
  }
}
