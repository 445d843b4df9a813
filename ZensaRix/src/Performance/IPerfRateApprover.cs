/*
 * Unit presenter that also streams changed units and approved arrays of name, nullable rate and
 * unit count.
 */
using Yummy.Performance;

namespace ZensaRix.Performance
{
    public interface IPerfRateApprover : IPerfUnitPresenter
    {
        IObservable<WorkSessionUnitVM> RateChanged { get; }

        IObservable<(string UnitName, decimal? Rate, int Units)[]> RatesApproved { get; }
    }
}
