/*
 * Keeps fields in the lookup store, keyed by their FieldNumber.
 */
using Yummy.Agronomy;

namespace GalviVan.DataStore
{
    public class FieldMemoryStore : BasicLookupMemStore<Field, int>
    {
        public FieldMemoryStore() : base(a => a.FieldNumber)
        {
        }
    }
}
