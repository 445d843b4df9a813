/*
 * Declares async tray packing reports over a date range: packed versus sold counts per tray label
 * as named tuples, double scans, and all packed trays wrapped in a ResultMessage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Packing;

public interface ITrayPackingQuery
{
    Task<IEnumerable<(string trayLabel, int packed, int sold)>> GetPackedVsSoldAsync(DateTime startDate, DateTime endDate);

    Task<IEnumerable<PackedTray>> GetDoubleScansAsync(DateTime startDate, DateTime endDate);

    Task<ResultMessage<IEnumerable<PackedTray>>> GetPeriodAsync(DateTime startDate, DateTime endDate);

}
