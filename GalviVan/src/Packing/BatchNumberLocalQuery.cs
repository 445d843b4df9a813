/*
 * Answers batch-number reads through the base local query over the datastore and memory store,
 * passes number lookups to the web query, and applies two message-stream events to both stores. A
 * created event inserts the batch into the datastore and then adds or updates it in memory. A
 * got-id event writes the new sequence number to the datastore and then to memory, so a failing
 * datastore write leaves memory unchanged.
 */
using GalviVan.DataStore;
using Yummy.Packing;
using Yummy.Types;

namespace GalviVan.Packing
{
    public class BatchNumberLocalQuery : SeriousLocalQuery<BatchNumber, Guid>, IBatchNumberQuery,
        IAsyncMessageConsumer<BatchNumberCreatedEvent>, IAsyncMessageConsumer<BatchNumberGotIdOperation>
    {
        public BatchNumberLocalQuery(BatchNumberDatastore datastore, BatchNumberWebQuery webQuery, BatchNumberMemStore memstore) : base(datastore, memstore)
        {
            this.webQuery = webQuery;
            this.directDatastore = datastore;
            this.directMemstore = memstore;
        }

        public async Task ConsumeAsync(IEnvelope<BatchNumberCreatedEvent> env)
        {
            BatchNumberCreatedEvent msg = env.TBody;
            await datastore.InsertManyAsync([msg.Batch]);
            memstore.AddOrUpdate(msg.Batch);
        }

        public Task<int?> RequestNumberAsync()
        {
            return webQuery.RequestNumberAsync();
        }

        public Task<int?> LookupNumberAsync(Guid batchNumberGuid)
        {
            // Gives null whenever the web call does not report success.
            return webQuery.LookupNumberAsync(batchNumberGuid);
        }

        public async Task ConsumeAsync(IEnvelope<BatchNumberGotIdOperation> message)
        {
            await this.directDatastore.UpdateBatchSequenceNumber(message.TBody.BatchGuid, message.TBody.NewBatchId);
            await this.directMemstore.UpdateBatchSequenceNumber(message.TBody.BatchGuid, message.TBody.NewBatchId);
        }

        private readonly BatchNumberWebQuery webQuery;
        private readonly BatchNumberDatastore directDatastore;
        private readonly BatchNumberMemStore directMemstore;
    }
}
