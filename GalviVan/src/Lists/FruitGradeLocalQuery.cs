/*
 * Fruit grades keyed by int come from SimpleLocalQuery, and the explicit
 * IFruitGradeQuery.GetAllAsync only forwards to the base class list.
 */
using Nito.AsyncEx;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalviVan.DataStore;
using Yummy.List;
using Yummy.Types;

namespace GalviVan.Lists
{
    public class FruitGradeLocalQuery(IBasicDatastore<FruitGrade> datastore, IMemoryStore<FruitGrade, int> memstore) : SimpleLocalQuery<FruitGrade, int>(datastore, memstore), IFruitGradeQuery
    {
        Task<IEnumerable<FruitGrade>> IFruitGradeQuery.GetAllAsync()
        {
            return base.GetAllAsync();
        }
    }
}
