/*
 * Stores packing-waste records in the datastore and memory store passed in by the factory, adding
 * the record from each weighed-waste event to both.
 */
using System;
using System.Threading.Tasks;
using GalviVan.DataStore;
using Yummy.Packing.Waste;
using Yummy.Types;

namespace GalviVan.Packing.Waste
{
    public class PackWasteLocalQuery : SeriousLocalQuery<PackWaste, Guid>, IAsyncMessageConsumer<PackWasteWeighedEvent>
    {
        public PackWasteLocalQuery(ISeriousDatastore<PackWaste> datastore, ISeriousMemoryStore<PackWaste, Guid> memstore) : base(datastore, memstore)
        {
        }

        /// <summary>
        /// Writes to the datastore before the memstore, so a failed insert leaves memory unchanged.
        /// </summary>
        public async Task ConsumeAsync(IEnvelope<PackWasteWeighedEvent> message)
        {
            // Only the PackWaste carried in the event body is stored; the rest of the envelope is
            // ignored.
            PackWaste thingToInsert = message.TBody.PackWaste;
            await this.datastore.InsertManyAsync(new[] { thingToInsert });
            this.memstore.AddOrUpdate(thingToInsert);
        }
    }
}
