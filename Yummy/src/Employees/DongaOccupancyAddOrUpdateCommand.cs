/*
 * Carries one DongaOccupancyRecord to be added or updated, and wraps it through Envelop for
 * sending.
 */
namespace Yummy.Employees
{
    [ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllFields, SkipConstructor = true)]
    public class DongaOccupancyAddOrUpdateCommand : Yummy.Types.IYummyCommand
    {
        public System.Guid Id { get; private set; }
        public DongaOccupancyRecord Record { get; private set; }

        public DongaOccupancyAddOrUpdateCommand(System.Guid id, DongaOccupancyRecord record)
        {
            this.Id = id;
            this.Record = record;
        }

        public Yummy.Types.IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            // Unlike the sibling commands, which pass null in this position, this one creates a
            // new Guid on every Envelop call.
            return Yummy.Types.Envelope<DongaOccupancyAddOrUpdateCommand>.Create(this, orgCode, username, stationName, System.Guid.NewGuid());
        }
    }
}
