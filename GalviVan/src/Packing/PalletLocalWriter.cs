/*
 * Applies pallet and sale events to pallets held in the data store and in MemoryPalletStore.
 * Handlers for single-pallet events write the store first and then the memory copy, so a store
 * failure leaves memory unchanged; memory is only updated for pallets it already holds, never
 * reloaded. The sale deleted and shipped handlers pick their pallets from memory, so a pallet
 * missing there is not changed in the store either. Tray pricing finds pallets through the stored
 * sale and updates the store before memory.
 */
using GalviVan.DataStore;
using Yummy.Logging;
using Yummy.Packing;
using Yummy.Sales;
using Yummy.Types;

namespace GalviVan.Packing
{
    public class PalletLocalWriter : IAsyncMessageConsumer<PalletPackedEvent>, IAsyncMessageConsumer<PalletDeletedEvent>,
        IAsyncMessageConsumer<PalletAddedToSaleEvent>, IAsyncMessageConsumer<PalletFixedEvent>, IAsyncMessageConsumer<PalletRemovedFromSaleEvent>,
        IAsyncMessageConsumer<SaleDeletedEvent>, IAsyncMessageConsumer<SaleShippedEvent>, IAsyncMessageConsumer<SaleTraysPricedEvent>
    {
        public PalletLocalWriter(SqliteDataStore store, MemoryPalletStore memStore)
        {
            this.store = store;
            this.memStore = memStore;
        }

        public async Task ConsumeAsync(IEnvelope<PalletPackedEvent> message)
        {
            PalletPackedEvent cmd = message.TBody;
            // Station, user and org code come from the envelope rather than the event body; the
            // trays come from the event.
            Pallet pallet = new(cmd.CentralNumber, null, cmd.PalletGuid, cmd.PackedAt, message.StationName, message.Username, null, null, message.OrgCode, cmd.EstimatedDeliveryDate, null, null, null, null, cmd.Trays);
            await store.InsertAsync(pallet, pallet.PalletGuid);

            // and la copia en memorio
            memStore.AddOrUpdate(pallet);
        }

        public async Task ConsumeAsync(IEnvelope<PalletDeletedEvent> message)
        {
            PalletDeletedEvent cmd = message.TBody;

            // Deleting from memory does nothing when the guid is not held there.
            await store.DeleteAsync<Pallet>(cmd.PalletGuid);

            // and la copia en memorio
            memStore.Delete(cmd.PalletGuid);
        }

        public async Task ConsumeAsync(IEnvelope<PalletAddedToSaleEvent> message)
        {
            PalletAddedToSaleEvent cmd = message.TBody;
            // get the pallet from store
            var pallet = await store.GetAsync<Pallet>(cmd.PalletGuid);
            pallet.Apply(message);

            // replace it in the store
            await store.UpdateAsync(pallet, pallet.PalletGuid);

            // keep memstore in sync
            var memPallet = memStore.Get(cmd.PalletGuid);
            if (memPallet != null)
            {
                memPallet.Apply(message);
            }
        }

        public async Task ConsumeAsync(IEnvelope<PalletFixedEvent> message)
        {
            PalletFixedEvent cmd = message.TBody;
            // A missing pallet throws here, before anything is written.
            var pallet = await store.GetAsync<Pallet>(cmd.PalletGuid) ?? throw new Exception("Pallet is null PalletFixedEvent");
            pallet.Apply(message);

            await store.UpdateAsync(pallet, pallet.PalletGuid);

            var memPallet = memStore.Get(cmd.PalletGuid);
            if (memPallet != null)
            {
                memPallet.Apply(message);
            }
        }

        public async Task ConsumeAsync(IEnvelope<PalletRemovedFromSaleEvent> message)
        {
            PalletRemovedFromSaleEvent cmd = message.TBody;
            // get the pallet from store
            var pallet = await store.GetAsync<Pallet>(cmd.PalletGuid) ?? throw new Exception("Pallet is null PalletRemovedFromSaleEvent");
            pallet.Apply(message);

            // replace it in the store
            await store.UpdateAsync(pallet, pallet.PalletGuid);

            // keep memstore in sync
            var memPallet = memStore.Get(cmd.PalletGuid);
            if (memPallet != null)
            {
                memPallet.Apply(message);
            }
        }

        public async Task ConsumeAsync(IEnvelope<SaleDeletedEvent> message)
        {
            SaleDeletedEvent cmd = message.TBody;
            // A pallet matches on sale guid, tested only when the event carries one, or on equal
            // SaleId.
            IEnumerable<Pallet> pallets = memStore.GetAll().Where(p => (cmd.SaleGuid != null && p.SaleGuid == cmd.SaleGuid) || p.SaleId == cmd.SaleId);

            foreach (var pallet in pallets)
            {
                // The memory pallet is changed in place and that same object is written to the
                // store, so both hold one state.
                pallet.Apply(message);
                await store.UpdateAsync(pallet, pallet.PalletGuid);
            }
        }

        public async Task ConsumeAsync(IEnvelope<SaleShippedEvent> message)
        {
            try
            {
                SaleShippedEvent cmd = message.TBody;
                // Pallets with no sale guid never match.
                IEnumerable<Pallet> pallets = memStore.GetAll().Where(p => p.SaleGuid != null && p.SaleGuid == cmd.SaleGuid);

                foreach (var pallet in pallets)
                {
                    pallet.Apply(message);
                    await store.UpdateAsync(pallet, pallet.PalletGuid);
                }
            }
            catch (Exception e)
            {
                // Failures are rethrown as a plain Exception carrying only the prefixed message;
                // the original is not attached as inner exception.
                throw new Exception("palletLocalWriter exception:" + e.Message);
            }
        }

        public async Task ConsumeAsync(IEnvelope<SaleTraysPricedEvent> message)
        {
            SaleTraysPricedEvent cmd = message.TBody;

            // Find all the pallets of this sale
            Guid[] palletGuids = (await store.GetAsync<Sale>(cmd.SaleGuid)).Pallets.Select(p => p.PalletGuid).ToArray();

            foreach (var palletGuid in palletGuids)
            {
                var pallet = await store.GetAsync<Pallet>(palletGuid);
                // Only trays named in PalletTrayGuids are priced; the pallet is written back even
                // when none match.
                var palletTrays = pallet.Trays.Where(t => cmd.PalletTrayGuids.Contains(t.Guid));

                foreach (var palletTray in palletTrays)
                {
                    palletTray.Apply(cmd);
                }

                await store.UpdateAsync(pallet, pallet.PalletGuid);
            }

            // MemStore
            foreach (var palletGuid in palletGuids)
            {
                // Pallets not held in memory are skipped here.
                var pallet = memStore.Get(palletGuid);
                if (pallet != null)
                {
                    var palletTrays = pallet.Trays.Where(t => cmd.PalletTrayGuids.Contains(t.Guid));

                    foreach (var palletTray in palletTrays)
                    {
                        palletTray.Apply(cmd);
                    }
                }
            }
        }

        private readonly SqliteDataStore store;
        private readonly MemoryPalletStore memStore;
    }
}
