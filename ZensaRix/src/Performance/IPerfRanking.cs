/*
 * Holds worker pay records through Load and Clear, and streams selected groups of them through
 * WorkersSelected.
 */
using Yummy.Performance;

namespace ZensaRix.Performance
{
    public interface IPerfRanking
    {
        IObservable<IEnumerable<PerfWorkerPay>> WorkersSelected { get; }

        void Load(IEnumerable<PerfWorkerPay> perfRecords);

        void Clear();
    }
}
