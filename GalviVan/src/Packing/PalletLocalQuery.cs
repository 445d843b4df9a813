/*
 * Serves pallet queries and keeps the local pallet copies current by consuming pallet and sale
 * events. Reads look in the memory store first and fall back to the datastore. Each consumer
 * updates the datastore and then the cached copy if one is held. Sale events find affected pallets
 * by scanning the memory store. Central-number questions are passed through unchanged to
 * CentralPalletWebQuery.
 */
using Yummy.Central;
using GalviVan.DataStore;
using Yummy.Packing;
using Yummy.Sales;
using Yummy.Types;

namespace GalviVan.Packing
{
    public class PalletLocalQuery : SeriousLocalQuery<Pallet, Guid>, IPalletQuery, Yummy.Types.IAsyncMessageConsumer<PalletPackedEvent>, Yummy.Types.IAsyncMessageConsumer<PalletDeletedEvent>,
        Yummy.Types.IAsyncMessageConsumer<PalletAddedToSaleEvent>, Yummy.Types.IAsyncMessageConsumer<PalletFixedEvent>, Yummy.Types.IAsyncMessageConsumer<PalletRemovedFromSaleEvent>,
        Yummy.Types.IAsyncMessageConsumer<SaleDeletedEvent>, Yummy.Types.IAsyncMessageConsumer<SaleShippedEvent>, Yummy.Types.IAsyncMessageConsumer<SaleTraysPricedEvent>
    {
        private readonly PalletWebQuery webQuery;
        /// <summary>
        /// The same instances the base class holds as memstore and datastore, kept here with their
        /// concrete types for Search, Get, RemoveAsync and UpdateAsync.
        /// </summary>
        private readonly PalletMemoryStore mstore;
        private readonly PalletDataStore dstore;
        private readonly CentralPalletWebQuery cpq;
        private int shiftHours;

        public PalletLocalQuery(
            PalletDataStore datastore,
            PalletWebQuery webQuery,
            PalletMemoryStore memstore,
            CentralPalletWebQuery cpq
            ) : base(datastore, memstore)
        {

            this.webQuery = webQuery;
            this.mstore = memstore;
            this.dstore = datastore;
            this.cpq = cpq;
        }

        public async Task<Pallet> GetAsync(Guid guid)
        {
            // The memory store is checked first. The datastore is read only on a miss, and null
            // comes back if neither has the pallet.
            var p = memstore.Get(guid);
            if (p == null)
            {
                p = await dstore.Get(guid);
            }
            return p;
        }

        public async Task<IEnumerable<Pallet>> GetSeasonAsync(YummySeason season)
        {
            // The range runs from this season's start to the next season's start, so consecutive
            // seasons meet at one boundary date.
            return await datastore.GetPeriodAsync(season.SeasonStartDate, season.GetNextSeason().SeasonStartDate);
        }

        public async Task<IEnumerable<Pallet>> SearchAsync(string numberString)
        {
            // initMemstore is awaited before Search, as in most consumers below that read the
            // memory store.
            await initMemstore();
            return mstore.Search(numberString);
        }

        public async Task<int?> GetGrowerAutoIntegerAsync(Guid palletGuid)
        {
            var gr = await webQuery.GetPalletIdAsync(palletGuid);
            // Any failure, or a success without a value, yields null rather than an error.
            return gr.SuccessWithValue ? gr.Result : null;
        }

        public Task<IEnumerable<PalletTrayPreset>> GetTrayPresetsAsync()
        {
            return cpq.GetTrayPresetsAsync();
        }

        public Task<IEnumerable<int>> GetClaimedUnusedAsync(string orgCode, string username, string stationName)
        {
            return cpq.GetClaimedUnusedAsync(orgCode, username, stationName);
        }

        public Task<ReservedCentralNumberRange> GetCurrentReservedRangeAsync(string orgCode)
        {
            return cpq.GetCurrentReservedRangeAsync(orgCode);
        }

        public Task<bool> IsCurrentRangeMaxingOutAsync(string orgCode)
        {
            return cpq.IsCurrentRangeMaxingOutAsync(orgCode);
        }

        public async Task ConsumeAsync(Yummy.Types.IEnvelope<PalletPackedEvent> message)
        {
            await initMemstore();
            var cmd = message.TBody;
            // The pallet is built from the event's central number, guid, pack time, delivery
            // estimate and trays, plus the envelope's station, user and org. Every other field
            // starts as null.
            var p = new Pallet(cmd.CentralNumber, null, cmd.PalletGuid, cmd.PackedAt, message.StationName
                , message.Username, null, null, message.OrgCode, cmd.EstimatedDeliveryDate, null, null, null, null, cmd.Trays);
            // Stored first, then added to or replaced in the memory store, so an event seen again
            // overwrites the cached entry.
            await dstore.InsertManyAsync(new[] { p });
            memstore.AddOrUpdate(p);
        }

        public async Task ConsumeAsync(Yummy.Types.IEnvelope<PalletDeletedEvent> message)
        {
            await initMemstore();
            var cmd = message.TBody;

            // Removed from the datastore before the memory store. Both calls take only the guid.
            await dstore.RemoveAsync(cmd.PalletGuid);
            memstore.Delete(cmd.PalletGuid);
        }

        public async Task ConsumeAsync(Yummy.Types.IEnvelope<PalletAddedToSaleEvent> message)
        {
            await initMemstore();
            var cmd = message.TBody;
            // The stored pallet is updated from the datastore copy. The cached copy gets the same
            // event separately and only when it is present.
            var storedPallet = await dstore.Get(cmd.PalletGuid);
            storedPallet.Apply(message);
            await dstore.UpdateAsync(storedPallet);

            var cachedPallet = memstore.Get(cmd.PalletGuid);
            if(cachedPallet != null)
                cachedPallet.Apply(message);
            
        }

        public async Task ConsumeAsync(Yummy.Types.IEnvelope<PalletFixedEvent> message)
        {
            var cmd = message.TBody;

            // The datastore is the source for the update. A pallet missing there stops processing
            // with an exception, and the memory store is left untouched.
            var p = await dstore.Get(cmd.PalletGuid);
            if (p == null)
                throw new Exception("Pallet is null PalletFixedEvent");

            p.Apply(message);
            await dstore.UpdateAsync(p);

            var cachedPallet = memstore.Get(cmd.PalletGuid);
            if (cachedPallet != null)
                cachedPallet.Apply(message);
        }

        public async Task ConsumeAsync(Yummy.Types.IEnvelope<PalletRemovedFromSaleEvent> message)
        {
            var cmd = message.TBody;

            var p = await dstore.Get(cmd.PalletGuid);
            if (p == null)
                throw new Exception("Pallet is null PalletRemovedFromSaleEvent");

            p.Apply(message);
            await dstore.UpdateAsync(p);

            var cachedPallet = memstore.Get(cmd.PalletGuid);
            if (cachedPallet != null)
                cachedPallet.Apply(message);
        }

        public async Task ConsumeAsync(Yummy.Types.IEnvelope<SaleDeletedEvent> message)
        {
            await initMemstore();
            var cmd = message.TBody;

            // A pallet matches on SaleGuid when the event has one, or on SaleId in any case.
            // Matched pallets are changed in the memory store and then written to the datastore
            // one by one.
            var palls = memstore.GetAll().Where(p => (cmd.SaleGuid != null && p.SaleGuid == cmd.SaleGuid) || p.SaleId == cmd.SaleId);
            foreach (var pal in palls)
            {
                pal.Apply(message);
                await dstore.UpdateAsync(pal);
            }
        }

        public async Task ConsumeAsync(Yummy.Types.IEnvelope<SaleShippedEvent> message)
        {
            await initMemstore();
            try
            {
                var cmd = message.TBody;
                // Only pallets with a non-null SaleGuid equal to the event's are shipped, so
                // pallets linked only by SaleId are not matched here.
                var palls = memstore.GetAll().Where(p => (p.SaleGuid != null && p.SaleGuid == cmd.SaleGuid));
                foreach (var pal in palls)
                {
                    pal.Apply(message);
                    await dstore.UpdateAsync(pal);
                }
            }
            catch(Exception ex)
            {
                // Any failure is rethrown as a plain Exception whose message is the prefix plus
                // the original message.
                throw new Exception("palletLocalQuery exception:" + ex.Message);
            }
        }

        public async Task ConsumeAsync(Yummy.Types.IEnvelope<SaleTraysPricedEvent> message)
        {
            var cmd = message.TBody;

            // The memory store only decides which pallets belong to the sale. The trays are then
            // priced on datastore copies, and the cached copies are priced separately afterwards.
            var palls = memstore.GetAll().Where(p => (p.SaleGuid != null && p.SaleGuid == cmd.SaleGuid));

            // The guids are copied to an array first, so the lazy query is not run twice.
            var palletGuids = palls.Select(a => a.PalletGuid).ToArray();
            foreach (var palletGuid in palletGuids)
            {
                var pallet = await dstore.Get(palletGuid);
                // Only trays whose Guid is listed in the event are priced. The other trays on a
                // matched pallet keep their values.
                foreach (var tray in pallet.Trays.Where(t => cmd.PalletTrayGuids.Contains(t.Guid)))
                {
                    tray.Apply(cmd);
                }
                await dstore.UpdateAsync(pallet);
            }

            foreach(var palletGuid in palletGuids)
            {
                // A pallet no longer in the memory store is skipped here, since its datastore copy
                // was already updated above.
                var pallet = memstore.Get(palletGuid);
                if (pallet != null)
                {
                    foreach (var tray in pallet.Trays.Where(t => cmd.PalletTrayGuids.Contains(t.Guid)))
                    {
                        tray.Apply(cmd);
                    }
                }
            }
        }
    }
}
