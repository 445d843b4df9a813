using Yummy.Picking;
using Yummy.Types;

namespace GalviVan.DataStore;

/// <summary>
/// Pick record datastore that also applies the pick record change events to its rows.
/// </summary>
public interface IPickRecordClientPickingDatastore : IClientPickingDatastore<PickRecord>
    , IAsyncMessageConsumer<ClientPickRecordDeletedEvent>
    , IAsyncMessageConsumer<PickRecordBlockComboUpdatedEvent>
    , IAsyncMessageConsumer<PickRecordContainerTypeUpdatedEvent>
    , IAsyncMessageConsumer<PickRecordQuantityUpdatedEvent>
    , IAsyncMessageConsumer<PickRecordEmployeeUpdatedEvent>
    , IAsyncMessageConsumer<PickRecordWeightUpdatedEvent>
{
}

/// <summary>
/// Pick record memory store that also applies the pick record change events.
/// </summary>
public interface IPickRecordClientPickingMemoryStore : IClientPickingMemoryStore<PickRecord, Guid>
    , IAsyncMessageConsumer<ClientPickRecordDeletedEvent>
    , IAsyncMessageConsumer<PickRecordBlockComboUpdatedEvent>
    , IAsyncMessageConsumer<PickRecordContainerTypeUpdatedEvent>
    , IAsyncMessageConsumer<PickRecordQuantityUpdatedEvent>
    , IAsyncMessageConsumer<PickRecordEmployeeUpdatedEvent>
    , IAsyncMessageConsumer<PickRecordWeightUpdatedEvent>
{
}
