/*
 * Keeps field summaries in memory, keyed by their FieldNumber.
 */
using Yummy.Agronomy;

namespace GalviVan.DataStore
{
    public class FieldSummaryMemoryStore : BasicMemStore<FieldSummary, int>
    {
        public FieldSummaryMemoryStore() : base(a => a.FieldNumber)
        {
        }
    }
}
