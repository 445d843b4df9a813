/*
 * Performance reads for packing and warnings, added on top of the pending-warning queries
 * inherited from IPendingWarningQuery. Empty-tray packers, tray-packer detail and punnet-packer
 * performance are each read for a single day. Warnings can be read for a day, for a week, or for
 * everything since a given moment, and the warning types are listed separately.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Performance
{
    public interface IPerformanceQuery: IPendingWarningQuery
    {


        Task<IEnumerable<EmptyTrayPacker>> GetEmptyTrayPackersAsync(DateTime day);
        Task<IEnumerable<TrayPackerDetail>> GetTrayPackerDetailAsync(DateTime day);

        Task<IEnumerable<PerfPackerPunnet>> GetPunnetPackerPerformanceAsync(DateTime day);

        Task<IEnumerable<Warning>> GetWarningsAsync(DateTime day);
        Task<IEnumerable<Warning>> GetWarningsAsync(YummyWeek week);
        Task<IEnumerable<Warning>> GetWarningsSinceAsync(DateTime since);
        Task<IEnumerable<WarningType>> GetWarningTypesAsync();
    }
}
