/*
 * Keeps divisions in memory, keyed by their string DivisionCode.
 */
using Yummy.List;

namespace GalviVan.DataStore
{
    public class DivisionMemoryStore : BasicMemStore<Division, string>
    {
        public DivisionMemoryStore() : base(a => a.DivisionCode)
        {
        }
    }
}
