/*
 * Models number ranges reserved and claimed per organisation, and pallet numbers assigned from
 * them. GetUnused works out which claimed numbers are still free.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Yummy.Central
{
    public class ReservedCentralNumberRange
    {
        public string OrgCode { get; set; }
        public int RangeStart { get; set; }

        public int RangeEnd { get; set; }
    }

    public class ClaimedCentralNumberRange
    {
        public string OrgCode { get; set; }
        public string Username { get; set; }
        public string StationName { get; set; }
        public int RangeStart { get; set; }
        public int RangeEnd { get; set; }

        public static int[] GetUnused(ClaimedCentralNumberRange[] claimedranges, IEnumerable<int> assigned)
        {
            var claimedNumbers = new List<int>();
            foreach (var r in claimedranges)
            {
                // Ranges are inclusive: RangeStart 10 and RangeEnd 12 give length 3 and the
                // numbers 10, 11 and 12. An end below start minus one makes the length negative,
                // and Enumerable.Range throws.
                var rangeLength = r.RangeEnd - r.RangeStart + 1;
                claimedNumbers.AddRange(Enumerable.Range(r.RangeStart, rangeLength));
            }

            // Except also removes duplicates, so overlapping claimed ranges yield each free number
            // once.
            return claimedNumbers.Except(assigned).ToArray();
        }
    }

    public class AssignedCentralPalletNumber
    {
        public int Number { get; set; }
        public Guid PalletGuid { get; set; }
        public string OrgCode { get; set; }
        public string Username { get; set; }
        public string StationName { get; set; }

        public static string GenerateRavenId(string keyPath, AssignedCentralPalletNumber assigned)
        {
            // Example: keyPath "pallets" and Number 42 give "pallets/42".
            return string.Format("{0}/{1}", keyPath, assigned.Number);
        }
    }
}
