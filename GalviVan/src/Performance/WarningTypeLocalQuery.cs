/*
 * Keeps the locally stored warning types in step with add, edit and delete messages. Each handler
 * writes to the datastore first and awaits it, then updates the memory store. If the datastore
 * call throws, the memory store is left untouched.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Sync;
using GalviVan.DataStore;
using Yummy.List;
using Yummy.Types;
using Yummy.Performance;

namespace GalviVan.Performance
{
    public class WarningTypeLocalQuery : SimpleLocalQuery<WarningType, int>,
        IAsyncMessageConsumer<WarningTypeAddedEvent>,
        IAsyncMessageConsumer<WarningTypeDeletedEvent>,
        IAsyncMessageConsumer<WarningTypeEditedEvent>
    {
        public WarningTypeLocalQuery(IBasicDatastore<WarningType> datastore, IMemoryStore<WarningType, int> memstore) : base(datastore, memstore)
        {
        }

        public async Task ConsumeAsync(IEnvelope<WarningTypeEditedEvent> message)
        {
            // AddOrUpdate is used instead of an update call, so an edit for a type missing from
            // memory still adds it there.
            var type = message.TBody.NewWarningType;
            await datastore.UpdateAsync(type);
            memstore.AddOrUpdate(type);
        }

        public async Task ConsumeAsync(IEnvelope<WarningTypeDeletedEvent> message)
        {
            var type = message.TBody.WarningType;
            // The type object from the message is passed to both stores as it is, so removal
            // depends on how each store matches it against its own entries.
            await datastore.RemoveAsync(type);
            memstore.Delete(type);
        }

        public async Task ConsumeAsync(IEnvelope<WarningTypeAddedEvent> message)
        {
            var type = message.TBody.WarningType;
            // A single added type is wrapped in a one-item list to use the batch insert.
            await datastore.InsertManyAsync(new List<WarningType>() { type });
            memstore.AddOrUpdate(type);
        }
    }
}
