/*
 * Fetches pending warnings through three overloads: for a single day, for a YummyWeek, or with no
 * date filter at all.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Performance
{
    public interface IPendingWarningQuery
    {
        Task<IEnumerable<Warning>> GetPendingWarningsAsync(DateTime day);
        Task<IEnumerable<Warning>> GetPendingWarningsAsync(YummyWeek week);
        Task<IEnumerable<Warning>> GetPendingWarningsAsync();
    }
}
