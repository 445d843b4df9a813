/*
 * Reads all cages, or the cage scans between two times, each wrapped in a ResultMessage.
 */
using System;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Picking
{
    public interface ICageQuery
    {
        Task<ResultMessage<CagePacket>> GetCagesAsync();
        Task<ResultMessage<CageScanPacket>> GetScansAsync(DateTime start, DateTime end);

    }
}
