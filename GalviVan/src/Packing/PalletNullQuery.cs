/*
 * Answers pallet queries with made-up data and no storage. Each list call builds a new set of 19
 * pallets through createTestPallets, with fresh random guids and the current time, so the pallets
 * differ between calls. Because of this, GetAsync given a guid from an earlier call finds nothing
 * and yields null. The other methods return fixed values: an empty claimed list, a reserved range,
 * no maxing out, one auto number and four tray presets.
 */
using Yummy.Central;
using GalviVan.DataStore;
using Yummy.Packing;
using Yummy.Types;

namespace GalviVan.Packing
{
    public partial class PalletNullQuery : IPalletQuery
    {
        public Task<IEnumerable<Pallet>> SearchAsync(string numberString)
        {
            // return test pallets matching the search string
            var search = new Func<Pallet, bool>(p => p.CentralNumber == null ?
                                                         p.PalletGuid.ToString("N").StartsWith(numberString) :
                                                         p.CentralNumber.ToString().Contains(numberString));

            var test = createTestPallets().Where(search).ToArray();

            return Task.FromResult<IEnumerable<Pallet>>(test);
        }

        public Task<IEnumerable<Pallet>> GetCurrentAsync(DateTimeOffset startDate)
        {
            return Task.FromResult<IEnumerable<Pallet>>(createTestPallets());
        }

        public List<Pallet> createTestPallets()
        {
            List<Pallet> testTrays = new List<Pallet>();

            for (int i = 130_001; i < 130_020; i++)
            {
                // Every i except multiples of 15 gets i - 100_020, e.g. 130_001 gives 29_981; only
                // 130_005 is a multiple of 15 in this loop, so it alone gets null.
                int? cNo = i % 15 != 0 ? i - 100_020 : null;

                Pallet t = new(i, cNo,
                    Guid.NewGuid(), DateTime.Now, "No-PC", "Devo",
                    i % 4 != 0 ? 4020 : null, null, "testfarm", DateTime.Now.AddDays(1),
                    i % 3 != 0 ? DateTimeOffset.Now : null, null, null, null, Array.Empty<PalletTray>());
                testTrays.Add(t);
            }

            return testTrays;
        }

        public Task<IEnumerable<Pallet>> GetSeasonAsync(YummySeason season)
        {
            return Task.FromResult<IEnumerable<Pallet>>(createTestPallets());
        }

        public Task<Pallet> GetAsync(Guid palletGuid)
        {
            return Task.FromResult(createTestPallets().FirstOrDefault(p => p.PalletGuid == palletGuid));
        }

        public Task<IEnumerable<int>> GetClaimedUnusedAsync(string orgCode, string username, string stationName)
        {
            return Task.FromResult<IEnumerable<int>>(Array.Empty<int>());
        }

        /// <summary>
        /// The range that holds the central numbers of the test pallets.
        /// </summary>
        public Task<ReservedCentralNumberRange> GetCurrentReservedRangeAsync(string orgCode)
        {
            // Bounds are 130_001 - 100_020 = 29_981 and 130_019 - 100_020 = 29_999, the first and
            // last loop values shifted.
            return Task.FromResult(new ReservedCentralNumberRange { OrgCode = orgCode, RangeStart = 130_001 - 100_020, RangeEnd = 130_019 - 100_020 });
        }

        public Task<bool> IsCurrentRangeMaxingOutAsync(string orgCode)
        {
            return Task.FromResult(false);
        }

        public Task<int?> GetGrowerAutoIntegerAsync(Guid palletGuid)
        {
            // Same number for any guid.
            return Task.FromResult<int?>(123456);
        }

        public Task<IEnumerable<PalletTrayPreset>> GetTrayPresetsAsync()
        {
            return Task.FromResult<IEnumerable<PalletTrayPreset>>(new PalletTrayPreset[]
            {
                new("Coles Firsts", 1, "Firsts", "MIX", null, null),
                new("Coles HeatSeal", 16, "Firsts", "MIX", null, null),
                new("ALDI 500s", 5, "ALDI", "MIX", null, null),
                new("250 Cube 2nds", 8, "Seconds", "MIX", null, null),
            });
        }
    }
}
