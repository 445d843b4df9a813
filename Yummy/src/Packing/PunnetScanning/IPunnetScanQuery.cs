/*
 * Extends the didn't-clock query with per-day punnet scan reports: daily stats, per-packer stats
 * and history, and scans flagged as decode errors, duplicates or unknown punnet types.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Work;

namespace Yummy.Packing.PunnetScanning;


public interface IPunnetScanQuery : IDidntClockQuery
{
    Task<DailyScanStats> GetDailyScanStats(DateTime day);
    Task<IEnumerable<PackerStats>> GetPackerStats(DateTime day);
    Task<IEnumerable<PunnetScan>> GetPackerHistory(DateTime day, int employeeId);
    Task<IEnumerable<PunnetScan>> GetDecodeErrors(DateTime day);
    Task<IEnumerable<PunnetScan>> GetDuplicates(DateTime day);
    Task<IEnumerable<PunnetScan>> GetUnknownPunnetTypes(DateTime day);
}
