using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;
using Yummy.Work;

namespace GalviVan.Work
{
    public partial class WorkerTagHistoryWebQuery : ISequenceQuery<WorkerTagLocalHistory>, ITimeframeQuery<WorkerTagLocalHistory>
    {
        private readonly YummyWebApiClient apiClient;
        /// <summary>
        /// Sequence and timeframe pulls for worker tag history go through this client.
        /// </summary>
        public WorkerTagHistoryWebQuery(YummyWebApiClient apiClient)
        {
            this.apiClient = apiClient;
        }
    }
}
