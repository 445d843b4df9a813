/*
 * Keeps field rows keyed by the pair of field number and row number.
 */
using Yummy.Agronomy;

namespace GalviVan.DataStore
{
    public class FieldRowMemoryStore : BasicMemStore<FieldRow, (int FieldNumber, int RowNumber)>
    {
        public FieldRowMemoryStore() : base(a => (a.FieldNumber, a.RowNumber))
        {
        }
    }
}
