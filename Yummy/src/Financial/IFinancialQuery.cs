/*
 * Declares an async lookup of income per cultivar for one YummySeason.
 */
using Yummy.Types;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Yummy.Financial;

public interface IFinancialQuery
{
    Task<IEnumerable<CultivarIncome>> GetCultivarIncomeAsync
        (YummySeason season);
}
