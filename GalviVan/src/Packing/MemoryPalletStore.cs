/*
 * Keeps pallets in an in-memory list, treating PalletGuid as the key when adding, updating and
 * deleting. Readers get array copies of the list, so enumerating a result is not disturbed by
 * later adds or removals. The Pallet objects are shared, though, so changing one that a reader got
 * changes the stored pallet too.
 */
using Yummy.Packing;
using Yummy.Types;

namespace GalviVan.Packing
{
    public class MemoryPalletStore
    {
        public MemoryPalletStore()
        {
            allpallets = new List<Pallet>();
        }

        public IEnumerable<Pallet> GetAll()
        {
            return allpallets.ToArray();
        }

        public Pallet? Get(int key)
        {
            // Matches on GrowerPalletId; pallets without one never match, and the first match in
            // list order wins.
            return allpallets.FirstOrDefault(a => a.GrowerPalletId.HasValue && a.GrowerPalletId.Value == key);
        }

        public Pallet? Get(Guid key)
        {
            return allpallets.FirstOrDefault(a => a.PalletGuid == key);
        }

        public void AddOrUpdate(Pallet pallet)
        {
            Pallet? existing = null;

            existing = allpallets.FirstOrDefault(a => a.PalletGuid == pallet.PalletGuid);

            if (existing != null)
            {
                // Replacing removes and re-appends, so an updated pallet moves to the end of the
                // list.
                allpallets.Remove(existing);
            }

            allpallets.Add(pallet);
        }

        public void Delete(Guid guid)
        {
            var pallet = allpallets.FirstOrDefault(a => a.PalletGuid == guid);
            if (pallet != null)
            {
                allpallets.Remove(pallet);
            }
        }

        public void ReplaceAll(IEnumerable<Pallet> newPallets)
        {
            allpallets.Clear();
            // Unlike Merge, this adds the incoming pallets as given, without collapsing duplicate
            // guids.
            allpallets.AddRange(newPallets);
        }

        public void Merge(IEnumerable<Pallet> incoming)
        {
            var source = incoming.ToArray();
            for (int i = 0; i < source.Length; i++)
            {
                AddOrUpdate(source[i]);
            }
        }

        public IEnumerable<Pallet> GetSeason(YummySeason season)
        {
            var nextSeasonDate = season.GetNextSeason().SeasonStartDate;
            // Half-open window: packed on or after this season's start and before the next
            // season's start.
            return allpallets.Where(p => p.PackedAt >= season.SeasonStartDate
                                         && p.PackedAt < nextSeasonDate).ToArray();
        }

        public IEnumerable<Pallet> Search(string numberString)
        {
            // Exact string comparison, so "0123" does not find 123; a hit on either the central
            // number or the grower id is enough.
            return allpallets.Where(p => (p.CentralNumber.HasValue && p.CentralNumber.Value.ToString() == numberString)
                                         || (p.GrowerPalletId.HasValue && p.GrowerPalletId.Value.ToString() == numberString)).ToArray();
        }

        private readonly List<Pallet> allpallets;
    }
}
