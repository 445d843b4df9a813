/*
 * Pairs an operation id with a locally created piecework batch and wraps both into an envelope for
 * a given organisation, user and station.
 */
using Yummy.Types;

namespace Yummy.Work
{
    public class AddPieceworkBatchOperation : IYummyOperation
    {
        private readonly Guid id;
        private readonly PieceworkLocalBatch note;

        public AddPieceworkBatchOperation(Guid id, PieceworkLocalBatch note)
        {
            this.id = id;
            this.note = note;
        }

        public Guid Id => id;
        public PieceworkLocalBatch Note => note;

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            // The batch's own id is passed to the envelope as an extra argument.
            return Envelope<AddPieceworkBatchOperation>.Create(this, orgCode, username, stationName, note.BatchId);
        }
    }
}
