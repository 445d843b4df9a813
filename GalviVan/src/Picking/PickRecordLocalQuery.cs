/*
 * Reads pick records through its base query and keeps the same datastore and memory store current
 * by consuming pick-record events. An added event is turned into records and written to both
 * stores; every other event is passed on to the datastore and then to the memory store. Each
 * handler awaits the datastore first, so if that step throws, the memory store is left unchanged.
 */
using GalviVan.DataStore;
using Yummy.Picking;
using Yummy.Types;

namespace GalviVan.Picking;

public class PickRecordLocalQuery : ClientPickingQuery<PickRecord, Guid>,
    IAsyncMessageConsumer<PickRecordAddedEvent>,
    IAsyncMessageConsumer<ClientPickRecordDeletedEvent>,
    IAsyncMessageConsumer<PickRecordBlockComboUpdatedEvent>,
    IAsyncMessageConsumer<PickRecordContainerTypeUpdatedEvent>,
    IAsyncMessageConsumer<PickRecordQuantityUpdatedEvent>,
    IAsyncMessageConsumer<PickRecordEmployeeUpdatedEvent>,
    IAsyncMessageConsumer<PickRecordWeightUpdatedEvent> {

    /// <summary>
    /// These are kept under the pick-record store interfaces, which supply the insert, merge and
    /// event-consuming calls the handlers need.
    /// </summary>
    private readonly IPickRecordClientPickingDatastore fullDatastore;
    private readonly IPickRecordClientPickingMemoryStore fullMemstore;

    public PickRecordLocalQuery(IPickRecordClientPickingDatastore datastore, IPickRecordClientPickingMemoryStore memstore) : base(datastore, memstore) {
        fullDatastore = datastore;
        fullMemstore = memstore;
    }

    public async Task ConsumeAsync(IEnvelope<PickRecordAddedEvent> message) {
        var ev = message.TBody;
        // One event can carry several containers, and each becomes its own record through ToPure
        // with the event passed in. Two containers give two records, which are inserted and merged
        // as one batch.
        var recs = ev.Containers.Select(a => a.ToPure(ev)).ToArray();
        await fullDatastore.InsertManyAsync(recs);
        fullMemstore.Merge(recs);
    }

    public async Task ConsumeAsync(IEnvelope<ClientPickRecordDeletedEvent> message) {
        await fullDatastore.ConsumeAsync(message);
        await fullMemstore.ConsumeAsync(message);
    }

    public async Task ConsumeAsync(IEnvelope<PickRecordBlockComboUpdatedEvent> message) {
        await fullDatastore.ConsumeAsync(message);
        await fullMemstore.ConsumeAsync(message);
    }

    public async Task ConsumeAsync(IEnvelope<PickRecordContainerTypeUpdatedEvent> message) {
        await fullDatastore.ConsumeAsync(message);
        await fullMemstore.ConsumeAsync(message);
    }

    public async Task ConsumeAsync(IEnvelope<PickRecordQuantityUpdatedEvent> message) {
        await fullDatastore.ConsumeAsync(message);
        await fullMemstore.ConsumeAsync(message);
    }

    public async Task ConsumeAsync(IEnvelope<PickRecordEmployeeUpdatedEvent> message) {
        await fullDatastore.ConsumeAsync(message);
        await fullMemstore.ConsumeAsync(message);
    }

    public async Task ConsumeAsync(IEnvelope<PickRecordWeightUpdatedEvent> message) {
        await fullDatastore.ConsumeAsync(message);
        await fullMemstore.ConsumeAsync(message);
    }
}
