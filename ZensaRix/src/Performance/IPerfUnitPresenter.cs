/*
 * Loads one session with its worker pay records, session rates and reference rate in one call, or
 * clears it.
 */
using Yummy.Payroll;
using Yummy.Performance;

namespace ZensaRix.Performance
{
    public interface IPerfUnitPresenter
    {
        void LoadSession(ISessionStats session, IEnumerable<PerfWorkerPay> perfRecords, IEnumerable<SessionRate> sessionRates, decimal referenceRate);

        void Clear();
    }
}
