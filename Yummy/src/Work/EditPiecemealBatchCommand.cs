/*
 * Holds a request to edit a piecework batch. It can be wrapped in an envelope for sending, and
 * Accept turns it into the matching edited event.
 */
using Yummy.Types;

namespace Yummy.Work
{
    public class EditPiecemealBatchCommand: IYummyCommand
    {
        public Guid Id { get; private set; }
        public PieceworkBatch Batch { get; private set; }

        public EditPiecemealBatchCommand(Guid id,PieceworkBatch batch)
        {
            Id = id;
            Batch = batch;
        }
        public IEnvelope Envelop(string orgCode, string username, string stationName)
          => Envelope <EditPiecemealBatchCommand>.Create(this, orgCode, username, stationName);

        /// <summary>
        /// The event keeps this command's id and only the batch's id, not the whole batch. Batch
        /// must be non-null, or this throws.
        /// </summary>
        public PiecemealBatchEditedEvent Accept() => new(Id, Batch.BatchId);
    }

}
