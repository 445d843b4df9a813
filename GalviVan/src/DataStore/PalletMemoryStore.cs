/*
 * Keeps pallets keyed by PalletGuid and timed by PackedAt, and searches them by central number.
 * Search first tries an exact numeric hit, then falls back to substring matching on the number's
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Packing;

namespace GalviVan.DataStore
{
    public class PalletMemoryStore : RegularMemoryStore<Pallet, Guid>
    {
        public PalletMemoryStore(TimeSpan keepWindow) : base(
            a => a.PalletGuid, 
            a => a.PackedAt,
            keepWindow)
        {
        }

        public IEnumerable<Pallet> Search(string searchString)
        {
            if (string.IsNullOrWhiteSpace(searchString))
            {
                return [];
            }

            int searchNumber;
            // A numeric search that hits a CentralNumber exactly returns only that pallet. For
            // example, "12" returns pallet 12 alone even if 120 exists, and falls through to
            // substring matching when no pallet 12 exists.
            if (int.TryParse(searchString, out searchNumber))
            {
                var match = allthings.FirstOrDefault(a => a.CentralNumber == searchNumber);
                if (match is not null)
                {
                    return [match];
                }
            }

            // Pallets without a CentralNumber never match. Otherwise the text is matched against
            // the decimal form, so "12" finds 120 and 312.
            return allthings.Where(p => p.CentralNumber.HasValue && p.CentralNumber.ToString()!.Contains(searchString)).ToArray();
        }

    }
}
