using Yummy.Picking;
using Yummy.Work;

namespace Yummy.Performance;

/// <summary>
/// One picker's day (PerfPickerUnits) with its pay: each unit's amount (kgs, outers or inners,
/// by the unit's pay-by) times its rate, or hours times the rate for an hourly unit, never less
/// than the minimum wage for the hours picked. With no rate set, or any unit without a rate,
/// Pay is null.
/// </summary>
public class PerfPickerPayUnits : BindableBase, ITimesheetRecord
{
    private readonly decimal minimumWage;
    private (string unitName, decimal? rate, int payBy)[] rates;

    public PerfPickerPayUnits(PerfPickerUnits pick, decimal minimumWage, decimal casualWage, decimal pieceWorkWage)
    {
        Pick = pick;
        this.minimumWage = minimumWage;
    }

    public PerfPickerUnits Pick { get; }

    public DateTime WorkDate => Pick.WorkDate;
    public double HoursClocked => Pick.HoursClocked;
    public double HoursPicking => Pick.HoursPicking;
    public float LunchTime => Pick.LunchTime;
    public decimal PickedWeight => Pick.PickedWeight;
    public decimal RubbishWeight => Pick.RubbishWeight;
    public float InnerCount => Pick.InnerCount;
    public float OuterCount => Pick.OuterCount;
    public double KgsPerHour => Pick.HoursPicking > 0 ? (double)Pick.PickedWeight / Pick.HoursPicking : 0;

    public decimal? Pay
    {
        get
        {
            if (rates == null || rates.Any(r => !r.rate.HasValue)) return null;
            decimal pay = 0;
            foreach (var (unitName, pickedWeight, _, outerCount, innerCount) in Pick.PickUnits)
            {
                var rate = rates.FirstOrDefault(r => string.Equals(r.unitName, unitName, StringComparison.OrdinalIgnoreCase));
                if (rate.unitName == null) continue;
                pay += rate.payBy switch
                {
                    DailyPickRate.PayByHour => (decimal)Pick.HoursPicking * rate.rate.Value,
                    PayBy.OuterContainers => (decimal)outerCount * rate.rate.Value,
                    PayBy.InnerContainers => (decimal)innerCount * rate.rate.Value,
                    _ => pickedWeight * rate.rate.Value
                };
            }
            return Math.Max(pay, minimumWage * (decimal)Pick.HoursPicking);
        }
    }

    public decimal? PayPerHour => Pay.HasValue && Pick.HoursPicking > 0 ? Pay / (decimal)Pick.HoursPicking : null;

    /// <summary>Sets the unit rates (name, rate, pay-by); null clears them.</summary>
    public void SetPayRate((string unitName, decimal? rate, int payBy)[] rates)
    {
        this.rates = rates;
        RaisePropertyChanged(nameof(Pay));
        RaisePropertyChanged(nameof(PayPerHour));
    }

    public void SetLunch(float lunchTime)
    {
        Pick.SetLunch(lunchTime);
        RaisePropertyChanged(nameof(LunchTime));
        RaisePropertyChanged(nameof(HoursPicking));
        RaisePropertyChanged(nameof(KgsPerHour));
        RaisePropertyChanged(nameof(Pay));
        RaisePropertyChanged(nameof(PayPerHour));
    }
}
