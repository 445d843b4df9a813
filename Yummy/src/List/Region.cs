/*
 * Holds a region's name and its locations, and can return their ids as an array.
 */
using System.Collections.Generic;
using System.Linq;

namespace Yummy.List
{
    public record Region(string RegionName, IEnumerable<Location> Locations)
    {
        public int[] GetLocationIds()
        {
            // The ids keep the enumeration order, duplicates are kept, and each call enumerates
            // Locations again.
            return Locations.Select(a => a.Id).ToArray();
        }
    }
}
