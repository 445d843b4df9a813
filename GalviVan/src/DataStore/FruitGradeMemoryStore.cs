/*
 * Keeps fruit grades in memory, keyed by their integer Id.
 */
using Yummy.List;

namespace GalviVan.DataStore
{
    public class FruitGradeMemoryStore : BasicMemStore<FruitGrade, int>
    {
        public FruitGradeMemoryStore() : base(a => a.Id)
        {
        }
    }
}
