/*
 * Records that a piecework batch was added. It keeps the full batch and a stream number, and wraps
 * itself in an envelope tagged with the batch id.
 */
using Yummy.Types;

namespace Yummy.Work
{
    public class PiecemealBatchAddedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly PieceworkBatch batch;

        /// <summary>
        /// When the caller omits eventStream it is 30. The value is stored once and cannot be
        /// changed from outside.
        /// </summary>
        public PiecemealBatchAddedEvent(Guid id, PieceworkBatch batch, int eventStream=30)
        {
            this.id = id;
            this.batch = batch;
            EventStream = eventStream;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)=>
            Envelope<PiecemealBatchAddedEvent>.Create(this, orgCode, username, stationName, batch.BatchId);

        public Guid Id => id;
        public PieceworkBatch Batch => batch;

        public int EventStream { get; private set; }
    }
}
