/*
 * Describes deleting a piecework record by its integer id and wraps that request into an envelope
 * for a given organisation, user and station.
 */
using Yummy.Types;

namespace Yummy.Work
{
    public class DeletePieceworkRecordOperation : IYummyOperation
    {
        private Guid id;
        private int recordId;

        public DeletePieceworkRecordOperation(Guid id, int recordId)
        {
            this.id = id;
            this.recordId = recordId;
        }

        public Guid Id=>id;
        public int RecordId => recordId;

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
         // No extra id is passed here, while the batch operations pass their batch id.
         return Envelope<DeletePieceworkRecordOperation>.Create(this, orgCode, username, stationName);
        }
    }
}
