/*
 * Builds per-packer performance records. Each EmptyTrayPacker is copied into a PerfTrayPacker
 * along with its tray counts per punnet type, which come from the detail rows that match its
 * employee id. The results are ordered by total kilograms, heaviest first. LookupPunnet resolves
 * the punnet type ids behind those counts and CompareByTotalKgs supplies the ordering.
 */
using System.Collections.Generic;
using System.Linq;
using Yummy.List;
using Yummy.Performance;

namespace Yummy.Alg
{
    public static partial class Performance
    {
        public static PunnetType LookupPunnet(PunnetType[] punnets, int punnetTypeId)
        {
            PunnetType found = punnets.FirstOrDefault(x => x.PunnetTypeId == punnetTypeId);
            // An unknown id yields a new placeholder with id -1 instead of null, so callers never
            // get null from here.
            return found ?? new PunnetType(-1, "Unknown Tray", "Unknown", 0, 0, false, 0, new decimal?(0.0M), "", "", new bool?(false), string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// The employee's packed trays counted per punnet type.
        /// </summary>
        internal static PackedTrayCount[] calculatePunnets(PunnetType[] punnets, IEnumerable<TrayPackerDetail> details, int employeeId)
        {
            // All details are scanned again for each employee. The result has one PackedTrayCount
            // per distinct punnet type id, with Trays summed; rows of 3 and 5 trays of one type
            // give 8.
            return details.Where(d => d.EmployeeId == employeeId)
                          .GroupBy(d => d.PunnetTypeId)
                          .Select(g => new PackedTrayCount(LookupPunnet(punnets, g.Key), g.Sum(d => d.Trays)))
                          .ToArray();
        }

        private static double TotalKgs(PerfTrayPacker x)
        {
            // Missing waste counts as zero.
            return x.PackedKgs + x.WasteKgs.GetValueOrDefault();
        }

        /// <summary>
        /// Orders by packed plus waste kilograms, descending. For example, a with 120 and b with 80
        /// returns -1, so a comes first. A NaN total sorts after any number, and two NaN totals
        /// compare equal.
        /// </summary>
        private static int CompareByTotalKgs(PerfTrayPacker a, PerfTrayPacker b)
        {
            double totalB = TotalKgs(b);
            double totalA = TotalKgs(a);
            if (totalB < totalA)
                return -1;
            if (totalB > totalA)
                return 1;
            if (totalB == totalA)
                return 0;
            if (!double.IsNaN(totalA))
                return -1;
            return double.IsNaN(totalB) ? 0 : 1;
        }

        public static PerfTrayPacker[] AssembleTrayPackerPerformance(PunnetType[] punnets,
                                                                     IEnumerable<EmptyTrayPacker> packers,
                                                                     IEnumerable<TrayPackerDetail> details)
        {
            PerfTrayPacker assemble(EmptyTrayPacker x) =>
                new PerfTrayPacker(x.WorkDate,
                                   x.EmployeeId,
                                   x.HoursPacking,
                                   x.WarningsReceived,
                                   x.WarningsIssued,
                                   x.Experience,
                                   x.ContractorName,
                                   x.EmployeeName,
                                   calculatePunnets(punnets, details, x.EmployeeId),
                                   x.WasteKgs);

            return packers.Select(assemble)
                          .OrderBy(p => p, Comparer<PerfTrayPacker>.Create(CompareByTotalKgs))
                          .ToArray();
        }
    }
}
