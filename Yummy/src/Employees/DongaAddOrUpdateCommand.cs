/*
 * Carries one Donga record to be added or updated, and wraps it through Envelop for sending.
 */
namespace Yummy.Employees
{
    /// <summary>
    /// With SkipConstructor the constructor is not run on deserialization, and every field,
    /// including auto-property backing fields, is written and read.
    /// </summary>
    [ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllFields, SkipConstructor = true)]
    public class DongaAddOrUpdateCommand : Yummy.Types.IYummyCommand
    {
        public System.Guid Id { get; private set; }

        public Donga Donga { get; private set; }

        public DongaAddOrUpdateCommand(System.Guid id, Donga donga)
        {
            this.Id = id;
            this.Donga = donga;
        }

        public Yummy.Types.IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Yummy.Types.Envelope<DongaAddOrUpdateCommand>.Create(this, orgCode, username, stationName, null);
        }
    }
}
