/*
 * Serves cultivars keyed by Guid from a local datastore that is mirrored in a memory store, and
 * keeps both stores in step by consuming add, edit and delete messages. Each handler writes to the
 * datastore first and only then changes the memory store.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Agronomy.Messages;
using GalviVan.DataStore;
using Yummy.List;
using Yummy.Types;

namespace GalviVan.Lists
{
    public class CultivarLocalQuery(IBasicDatastore<Cultivar> datastore, IMemoryStore<Cultivar, Guid> memstore) : SimpleLocalQuery<Cultivar,Guid>(datastore,memstore), ICultivarQuery, IAsyncMessageConsumer<CultivarAddedOperation>, IAsyncMessageConsumer<CultivarEditedOperation>, IAsyncMessageConsumer<CultivarDeletedOperation>
    {
        public async Task ConsumeAsync(IEnvelope<CultivarAddedOperation> message)
        {
            Cultivar cultivar = message.TBody.Cultivar;
            // After an insert, the memory store is cleared and reloaded from the whole datastore
            // instead of having only the one new cultivar added.
            await this.datastore.InsertManyAsync([cultivar]);
            this.memstore.Clear();
            this.memstore.LoadAll(await this.datastore.GetAllAsync());
        }

        public async Task ConsumeAsync(IEnvelope<CultivarEditedOperation> message)
        {
            Cultivar cultivar = message.TBody.Cultivar;
            await this.datastore.UpdateAsync(cultivar);
            this.memstore.AddOrUpdate(cultivar);
        }

        public async Task ConsumeAsync(IEnvelope<CultivarDeletedOperation> message)
        {
            Cultivar cultivar = message.TBody.Cultivar;
            await this.datastore.RemoveAsync(cultivar);
            this.memstore.Delete(cultivar);
        }

        /// <summary>
        /// The keyless GetAsync meets ICultivarQuery by returning the full list from the base
        /// class.
        /// </summary>
        public Task<IEnumerable<Cultivar>> GetAsync()
        {
            return this.GetAllAsync();
        }
    }
}
