/*
 * Wraps a PickingUnitStats for data binding: reads pass through to the model, and each change
 * raises notifications for every property that depends on it. Rate edits are rounded to two
 * decimals. Edits made through the RateInput text are also published on RateChanged. The per-kg,
 * per-outer and per-inner rates all divide the same total Cost, so they show one cost on each
 * basis. PercentageOfPrimaryRate and IsPrimaryRate compare this unit's kg rate with a value
 * supplied from outside through SetPrimaryRate.
 */
using ProtoBuf;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using Yummy.List;
using Yummy.Performance;
using Yummy.Work;

namespace Yummy.Picking;

public class PickingUnitStatsVM : Yummy.Types.BindableBase
{
    public PickingUnitStatsVM(PickingUnitStats stats)
    {
        this.stats = stats;
    }

    private readonly PickingUnitStats stats;
    /// <summary>
    /// Publishes only from the RateInput setter; setting Rate directly raises property changes but
    /// nothing here.
    /// </summary>
    private readonly Subject<PickingUnitStatsVM> changedSubject = new Subject<PickingUnitStatsVM>();
    /// <summary>
    /// Stays null until SetPrimaryRate is called, which keeps the percentage null.
    /// </summary>
    private decimal? primaryRate = null;
    private bool isEditingAvgTrayWeight = false;
    private bool isProbablyFullPicking = true;

    public IObservable<PickingUnitStatsVM> RateChanged => changedSubject.AsObservable<PickingUnitStatsVM>();

    public int UnitId => stats.UnitId;
    public string UnitName => stats.UnitName;
    public decimal KgsPicked => stats.KgsPicked;
    public decimal OutersPicked => stats.OutersPicked;
    public decimal InnersPicked => stats.InnersPicked;
    public int PayBy => stats.PayBy;
    public decimal? Rate
    {
        get => stats.Rate;
        set
        {
            // Rounds to two places to match the "0.00" format RateInput displays.
            if (value != null)
                stats.SetRate(decimal.Round(value.Value, 2));
            else
                stats.SetRate(value);
            // Cost, the per-basis rates and the primary-rate comparisons all derive from Rate, so
            // each is raised.
            OnPropertyChanged(nameof(Rate));
            OnPropertyChanged(nameof(RateInput));
            OnPropertyChanged(nameof(PercentageOfPrimaryRate));
            OnPropertyChanged(nameof(Cost));
            OnPropertyChanged(nameof(KgRate));
            OnPropertyChanged(nameof(OuterRate));
            OnPropertyChanged(nameof(InnerRate));
            OnPropertyChanged(nameof(IsPrimaryRate));
        }
    }

    public string RateInput
    {
        get => stats.Rate == null ? "" : stats.Rate.Value.ToString("0.00");
        set
        {
            // Parses with the current culture; empty or unparsable text clears the rate to null,
            // which makes Cost 0.
            if (decimal.TryParse(value, out decimal newValue))
                Rate = newValue;
            else
                Rate = null;
            changedSubject.OnNext(this);
        }
    }

    public string? OuterContainerName => stats.OuterContainerName;
    /// <summary>
    /// Outer names are pluralised with the null-forgiving operator, while a missing inner name
    /// falls back to "punnet".
    /// </summary>
    public string OuterContainerNamePlural => PunnetType.Pluralise(stats.OuterContainerName!);
    public string? InnerContainerName => stats.InnerContainerName;
    public string InnerContainerNamePlural => PunnetType.Pluralise(stats.InnerContainerName ?? "punnet");
    public bool HasInners => stats.HasInners;

    /// <summary>
    /// With Cost 60, 30 kg gives 2.00 per kg and 12 outers give 5.00 per outer; a zero quantity
    /// gives null.
    /// </summary>
    public decimal? KgRate => KgsPicked == 0 ? null : Cost / KgsPicked;
    public decimal? OuterRate => OutersPicked == 0 ? null : Cost / OutersPicked;
    public decimal? InnerRate => InnersPicked == 0 ? null : Cost / InnersPicked;

    public decimal? Cost => stats.Cost;
    /// <summary>
    /// Dividing by null yields null, so a zero count gives no average; 30 kg over 12 trays gives
    /// 2.5.
    /// </summary>
    public decimal? TrayAvgWeight => KgsPicked / (OutersPicked == 0 ? null : OutersPicked);
    public decimal? InnerAvgWeight => KgsPicked / (InnersPicked == 0 ? null : InnersPicked);

    /// <summary>
    /// Null when primaryRate is null, zero or negative. The result is a ratio and is not multiplied
    /// by 100: 2.00 against a primary rate of 2.50 gives 0.8.
    /// </summary>
    public decimal? PercentageOfPrimaryRate => !(primaryRate > 0)
        ? null
        : KgRate / primaryRate;

    public void SetPrimaryRate(decimal? primaryRate)
    {
        this.primaryRate = primaryRate;
        OnPropertyChanged(nameof(PercentageOfPrimaryRate));
        OnPropertyChanged(nameof(IsPrimaryRate));
    }

    public bool IsPayByKg => stats.PayBy == 0;
    public bool IsPayByOuter => stats.PayBy == 1;
    public bool IsPayByInner => stats.PayBy == 2;

    public void TogglePayBy(int rounding)
    {
        // The rounding value is passed through to set how many decimals the recalculated rate
        // keeps.
        stats.TogglePayBy(rounding);
        OnPropertyChanged(nameof(PayBy));
        OnPropertyChanged(nameof(Rate));
        OnPropertyChanged(nameof(RateInput));
        OnPropertyChanged(nameof(PercentageOfPrimaryRate));
        OnPropertyChanged(nameof(IsPayByKg));
        OnPropertyChanged(nameof(IsPayByOuter));
        OnPropertyChanged(nameof(IsPayByInner));
    }

    public void SetPayBy(int payBy, int rounding)
    {
        stats.SetPayBy(payBy, rounding);
        OnPropertyChanged(nameof(PayBy));
        OnPropertyChanged(nameof(Rate));
        OnPropertyChanged(nameof(RateInput));
        OnPropertyChanged(nameof(PercentageOfPrimaryRate));
        OnPropertyChanged(nameof(IsPayByKg));
        OnPropertyChanged(nameof(IsPayByOuter));
        OnPropertyChanged(nameof(IsPayByInner));
    }

    /// <summary>
    /// Uses exact decimal equality, so a rate that differs only in later decimals does not count as
    /// primary.
    /// </summary>
    public bool IsPrimaryRate => primaryRate != null && primaryRate == KgRate;

    public bool IsEditingAvgTrayWeight
    {
        get
        {
            return isEditingAvgTrayWeight;
        }
        set
        {
            isEditingAvgTrayWeight = value;
            OnPropertyChanged(nameof(IsEditingAvgTrayWeight));
        }
    }

    /// <summary>
    /// Like IsEditingAvgTrayWeight, this is view state kept only here; it starts true and is not
    /// written to the model.
    /// </summary>
    public bool IsProbablyFullPicking
    {
        get
        {
            return isProbablyFullPicking;
        }
        set
        {
            isProbablyFullPicking = value;
            OnPropertyChanged(nameof(IsProbablyFullPicking));
        }
    }

}
