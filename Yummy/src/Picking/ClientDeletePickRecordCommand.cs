/*
 * Client request to delete one pick record: Accept turns it into a deletion event for that record,
 * and Envelop wraps it with org, user and station details.
 */
using Yummy.Types;

namespace Yummy.Picking
{
    public class ClientDeletePickRecordCommand : IYummyCommand
    {
        private readonly Guid id;
        private readonly Guid pickRecordGuid;
        public ClientDeletePickRecordCommand(Guid id, Guid pickRecordGuid)
        {
            this.id = id;
            this.pickRecordGuid = pickRecordGuid;
        }

        /// <summary>
        /// The event gets a fresh Guid rather than this command's Id.
        /// </summary>
        public ClientPickRecordDeletedEvent Accept() => new(Guid.NewGuid(), pickRecordGuid);

        public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<ClientDeletePickRecordCommand>.Create(this, orgCode, username, stationName, pickRecordGuid);

        public Guid Id => id;
        public Guid PickRecordGuid => pickRecordGuid;
    }
}
