/*
 * Header with a title, fed by a session and by worker pay records with a reference rate, plus
 * Recalculate and Clear.
 */
using Yummy.Performance;

namespace ZensaRix.Performance
{
    public interface IPerfSessionHeader
    {
        string Title { get; }

        void LoadSession(ISessionStats session);

        void LoadPerformance(IEnumerable<PerfWorkerPay> perfRecords, decimal referenceRate);

        void Clear();

        void Recalculate();
    }
}
