/*
 * Titled actions that load asynchronously with a session and its worker pay records; worker
 * actions also accept a selected subset of workers.
 */
using Yummy.Performance;

namespace ZensaRix.Performance
{
    public interface ISessionAction
    {
        string Title { get; }

        Task LoadSession(ISessionStats session, IEnumerable<PerfWorkerPay> perfRecords);

        void Clear();
    }

    public interface IWorkerAction : ISessionAction
    {
        public void SelectWorkers(IEnumerable<PerfWorkerPay> selected);
    }
}
