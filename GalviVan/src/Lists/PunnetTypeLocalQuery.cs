/*
 * Serves punnet types keyed by int from the local datastore and memory store, forwards requests
 * for pay rates and packaging costs to the web query, and applies update and delete messages to
 * both stores.
 */
using Nito.AsyncEx;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalviVan.DataStore;
using Yummy.List;
using Yummy.Logging;
using Yummy.Packing;
using Yummy.Types;

namespace GalviVan.Lists
{
    public class PunnetTypeLocalQuery : SimpleLocalQuery<PunnetType, int>, IPunnetTypeQuery, IAsyncMessageConsumer<PunnetTypeInfoUpdatedOperation>, IAsyncMessageConsumer<PunnetTypeDeletedOperation>
    {
        private readonly PunnetTypeWebQuery webQuery;

        public PunnetTypeLocalQuery(IBasicDatastore<PunnetType> datastore, IMemoryStore<PunnetType, int> memstore, PunnetTypeWebQuery webQuery) : base(datastore, memstore)
        {
            this.webQuery = webQuery;
        }

        /// <summary>
        /// Rates are not held locally; every call goes to the web query and returns its
        /// ResultMessage unchanged.
        /// </summary>
        public Task<ResultMessage<IEnumerable<PunnetPayRate>>> GetRatesAsync()
        {
            return webQuery.GetRatesAsync();
        }
        public Task<ResultMessage<IEnumerable<PackagingCost>>> GetPackagingCostsAsync()
        {
            return this.webQuery.GetPackagingCostsAsync();
        }

        public async Task ConsumeAsync(IEnvelope<PunnetTypeInfoUpdatedOperation> message)
        {
            PunnetType type = message.TBody.UpdatedInfo;
            // The datastore is written before the memory store, so if UpdateAsync throws, the
            // in-memory copy is left as it was.
            await this.datastore.UpdateAsync(type);
            this.memstore.AddOrUpdate(type);
        }

        public async Task ConsumeAsync(IEnvelope<PunnetTypeDeletedOperation> message)
        {
            PunnetType type = message.TBody.DeletedPunnetType;
            // Deletes follow the same order: the record is removed from the datastore first and
            // then from memory.
            await this.datastore.RemoveAsync(type);
            this.memstore.Delete(type);
        }
    }
}
