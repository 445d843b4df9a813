/*
 * Answers connection lookups without any store or I/O: GetConnectionsAsync wraps
 * Connections.GetDefault for the given org code in an already-completed task.
 */
using System;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Central
{
    public class DefaultConnectionQuery : IConnectionQuery
    {
        public Task<Connections> GetConnectionsAsync(string orgCode)
        {
            return Task.FromResult(Connections.GetDefault(orgCode));
        }

        public Task<string> GetFarmBlobTokenAsync(string orgCode)
        {
            throw new NotImplementedException();
        }

        public Task<string> GetPassportOCRBlobTokenAsync(string orgCode)
        {
            throw new NotImplementedException();
        }

        public Task<string> GetWorkerBlobTokenAsync(long workerId)
        {
            throw new NotImplementedException();
        }
    }
}
