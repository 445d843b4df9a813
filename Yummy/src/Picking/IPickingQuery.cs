/*
 * Picking reads: daily pick rates for a date, division and location or over a period; picker times
 * and weigh-in stats for a day or a period; pay-by entries; and tray history.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Picking
{
    public interface IPickingQuery
    {
        Task<IEnumerable<DailyPickRate>> GetPickRateAsync(DateTime date, string divisionCode, int locationId);
        Task<IEnumerable<DailyPickRate>> GetPickRatesForPeriodAsync(DateTime startDate, DateTime endDate);
        /// <summary>
        /// Each pay-by comes back as an unnamed tuple of int, string, int, string, so callers must
        /// read its parts by position.
        /// </summary>
        Task<IEnumerable<(int, string, int, string)>> GetPayBysAsync();
        Task<IEnumerable<PickerTime>> GetPickerTimesAsync(DateTime pickDate);
        Task<IEnumerable<PickingWeighInStats>> GetWeighInStatsAsync(DateTime pickDate);
        Task<IEnumerable<PickingWeighInStats>> GetWeighInStatsPeriodAsync(DateTime startDate, DateTime endDate);
        /// <summary>
        /// limit defaults to 1 when the caller leaves it out.
        /// </summary>
        Task<IEnumerable<TrayHistory>> GetPickingTrayHistory(int trayNumber, int limit=1);
    }
}
