/*
 * Returns the StandardName of the first mapping, in list order, whose Match accepts the input, or
 * "unknown" when none match or the list is empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace selvalia.Mappings;

public class SelvaLiaMapper
{
    public static string GetStandardName(string input, IEnumerable<ISelvaLiaMapping> mappings) =>
        mappings.FirstOrDefault(m => m.Match(input))?.StandardName ?? "unknown";

}
