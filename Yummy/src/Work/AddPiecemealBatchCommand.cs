/*
 * Command carrying a new piecework batch, which Accept converts into a PiecemealBatchAddedEvent
 * with the same Id and Batch.
 */
using System;
using Yummy.Types;

namespace Yummy.Work
{
    public class AddPiecemealBatchCommand : IYummyCommand
    {
        public Guid Id { get; private set; }
        public PieceworkBatch Batch { get; private set; }

        public AddPiecemealBatchCommand(Guid id, PieceworkBatch batch)
        {
            Id = id;
            Batch = batch;
        }

        /// <summary>
        /// Passes Batch.BatchId rather than Id to Envelope.Create, so Batch must be non-null before
        /// this is called.
        /// </summary>
        public IEnvelope Envelop(string orgCode, string username, string stationName) =>
            Envelope<AddPiecemealBatchCommand>.Create(this, orgCode, username, stationName, Batch.BatchId);

        public PiecemealBatchAddedEvent Accept() => new(Id, Batch);
    }
}
