/*
 * Describes deleting a piecework batch by its id and wraps that request into an envelope for a
 * given organisation, user and station.
 */
using Yummy.Types;

namespace Yummy.Work
{
    public class DeletePieceworkBatchOperation : IYummyOperation
    {
        /// <summary>
        /// Set only in the constructor, and no member of this class changes them afterwards.
        /// </summary>
        private Guid id;
        private Guid batchId;

        public DeletePieceworkBatchOperation(Guid id,Guid batchId)
        {
            this.id = id;
            this.batchId = batchId;
        }

        public Guid Id=>id;
        public Guid BatchId => batchId;

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
         // The batch id is passed to the envelope as an extra argument.
         return Envelope<DeletePieceworkBatchOperation>.Create(this, orgCode, username, stationName,batchId);
        }
    }
}
