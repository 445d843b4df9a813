/*
 * Drives approval of per-unit pay rates for one work session. LoadSession binds a WorkSessionVM,
 * subscribes to each unit's rate changes, fills in missing rates from a performance-based
 * calculation and prices the worker pay records. Rate edits from a unit or from the adjust
 * commands go through setRate, which recalculates the session ratios and re-prices every loaded
 * pay record. ApproveCommand enters approving mode; the two submit commands then send a
 * session-rate or base-rate command on the message stream, store the ratios in local config and
 * leave approving mode. raise republishes the shared state and command availability after each
 * step.
 */
#nullable enable

using Yummy.Performance;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Reactive.Subjects;
using System.Reactive;
using System.Reactive.Linq;
using System.Collections.Generic;
using Yummy.App;
using Yummy.Serialisation;
using Yummy.Types;

namespace ZensaRix.Performance;

/// <summary>
/// A view-model for approving rates of units for a worksession.
/// </summary>
public class UnitRatesApprovalViewModel : BindableBase, IPerfRateApprover , IPerfUnitPresenter
{
  private readonly IMessageStream messageStream;
  private readonly FarmAppSettings app;
  private readonly IAppConfig localConfig;
  private bool hasStarted = false;
  private bool isApproving = false;
  private bool isWorking = false;
  /// <summary>
  /// Reference pay rate passed to LoadSession; setRate uses 1 while it is unset.
  /// </summary>
  private decimal? referenceRate = null;
  /// <summary>
  /// One subscription per unit of the bound session, disposed and replaced each time LoadSession
  /// binds a session.
  /// </summary>
  private IDisposable[]? subscriptions;
  /// <summary>
  /// Pending setRate run shared by unit_RateChanged, so changes that arrive while it runs await the
  /// same task; it is cleared after it completes.
  /// </summary>
  private Task? settingRatesTask;
  private object lockObject = new object();
  public Subject<WorkSessionUnitVM> rateChangedSubject = new Subject<WorkSessionUnitVM>();
  /// <summary>
  /// After a successful session-rate submit, emits each approved unit's name, rate and payable
  /// quantity.
  /// </summary>
  private readonly Subject<(string UnitName, decimal? Rate, int Units)[]> ratesApprovedSubject = new();
  public IObservable<(string UnitName, decimal? Rate, int Units)[]> RatesApproved => ratesApprovedSubject.AsObservable();
  private List<PerfWorkerPay>? perfRecords;
  /// <summary>
  /// Sessions with an earlier work date cannot enter approving mode, and ExecuteApprove shows this
  /// date in RateMessage.
  /// </summary>
  private DateTime sessionsBecomeAThing = new DateTime(2022, 4, 26);

  /// <summary>
  /// Fills fixed sample values without a message stream, settings or commands; only the other
  /// constructor wires the commands.
  /// </summary>
  public UnitRatesApprovalViewModel()
  {
    WorkDate = DateTime.Today;
    IsApproved = true;
    ApprovedBy = "sam";
    ApprovedAt = DateTimeOffset.Now.AddDays(-1.2);
    ApprovedNotes = "Good work everybody.";
    UnitRates = new ObservableCollection<WorkSessionUnitVM>();
  }

  public UnitRatesApprovalViewModel(IMessageStream messageStream, FarmAppSettings app)
  {
    this.messageStream = messageStream;
    this.app = app;
    this.localConfig = app.LocalConfig;
    // Both submit commands share CanExecuteSubmit, so each is enabled only while approving and not
    // working.
    this.ApproveCommand = new Prism.Commands.DelegateCommand(ExecuteApprove, CanExecuteApprove);
    this.SubmitRateCommand = new Prism.Commands.DelegateCommand(ExecuteSubmit, CanExecuteSubmit);
    this.SubmitBaseRatesCommand = new Prism.Commands.DelegateCommand(ExecuteSubmitBaseRates, CanExecuteSubmit);
    this.ChangePayByCommand = new Prism.Commands.DelegateCommand<WorkSessionUnitVM>(ExecuteChangePayBy);
    this.AdjustUpCommand = new Prism.Commands.DelegateCommand<WorkSessionUnitVM>(ExecuteAdjustUp);
    this.AdjustDownCommand = new Prism.Commands.DelegateCommand<WorkSessionUnitVM>(ExecuteAdjustDown);
    this.UnitRates = new ObservableCollection<WorkSessionUnitVM>();
  }

  /// <summary>
  /// The double-checked lock starts setRate once, and raise runs before the await so bindings
  /// refresh at once. Subscribers hear about the unit only after the pay records have been
  /// re-priced.
  /// </summary>
  private async void unit_RateChanged(WorkSessionUnitVM unit)
  {
    if(this.settingRatesTask == null)
    {
      lock(lockObject)
      {
        if(this.settingRatesTask == null)
        {
          this.settingRatesTask = this.setRate();
        }
      }
    }
    this.raise();
    
    await this.settingRatesTask;
    this.settingRatesTask = null;

    this.rateChangedSubject.OnNext(unit);
  }

  //---

  public WorkSessionVM SelectedSession { get; private set; }

  public ObservableCollection<WorkSessionUnitVM> UnitRates { get; private set; }

  public IObservable<WorkSessionUnitVM> RateChanged => this.rateChangedSubject.AsObservable();

  public DateTime WorkDate { get; private set; }

  public string? ApprovedBy { get; private set; }

  public string? ApprovedNotes { get; set; }

  public DateTimeOffset? ApprovedAt { get; private set; }

  public bool CanHandlePayroll { get; private set; } = false;

  public bool IsApproved { get; private set; } = false;

  public bool IsApproving => this.isApproving;

  public bool IsWorking
  {
    get { return isWorking; }
    set { isWorking = value; OnPropertyChanged(); }
  }

  public string? RateMessage { get; private set; }

  /// <summary>
  /// Get the retroactive Horticultural Award pay rate multiplier
  /// for the session.
  /// </summary>
  public decimal RelativeRate { get; private set; }

  /// <summary>
  /// Handles entering Approval mode.
  /// </summary>
  public Prism.Commands.DelegateCommand ApproveCommand { get; private set; }
  
  /// <summary>
  /// Handles setting and recording of rate.
  /// </summary>
  public Prism.Commands.DelegateCommand SubmitRateCommand { get; private set; }

  public Prism.Commands.DelegateCommand SubmitBaseRatesCommand { get; private set; }

  public Prism.Commands.DelegateCommand<WorkSessionUnitVM> AdjustUpCommand { get; private set; }

  public Prism.Commands.DelegateCommand<WorkSessionUnitVM> AdjustDownCommand { get; private set; }

  public Prism.Commands.DelegateCommand<WorkSessionUnitVM> ChangePayByCommand { get; private set; }

	/// <summary>
	/// Calls TogglePayBy with Stem on the unit, then re-prices the pay records through setRate.
	/// </summary>
	private async void ExecuteChangePayBy(WorkSessionUnitVM unit)
  {
    unit.TogglePayBy(PayByType.Stem);
    raise();
    await setRate();
  }

  /// <summary>
  /// Increase the pay rate by one cent.
  /// </summary>
  private async void ExecuteAdjustUp(WorkSessionUnitVM unit)
  {
    // Example: a rate of 0.25 becomes 0.26, and a unit with no rate starts from 0, giving 0.01.
    decimal delta = 0.01m;
    decimal rate = unit.Rate.GetValueOrDefault() + delta;

    unit.Rate = rate;
    // Ratios are recalculated at once so the session reflects the new rate before setRate repeats
    // this after its delay.
    this.SelectedSession.RecalculateRatios();

    raise();
    await setRate();

    rateChangedSubject.OnNext(unit);
  }

  /// <summary>
  /// Decrease the pay rate by one cent.
  /// </summary>
  private async void ExecuteAdjustDown(WorkSessionUnitVM unit)
  {
    decimal delta = -0.01m;
    // Example: 0.26 becomes 0.25, and a unit with no rate becomes -0.01.
    decimal rate = unit.Rate.GetValueOrDefault() + delta;

    unit.Rate = rate;
    this.SelectedSession.RecalculateRatios();

    raise();
    await setRate();

    rateChangedSubject.OnNext(unit);
  }

  /// <summary>
  /// Does nothing unless every unit has a rate. Older sessions and sessions without an ID only get
  /// a RateMessage. Otherwise approving mode starts, and IsApproved stays false until a submit
  /// succeeds.
  /// </summary>
  private void ExecuteApprove()
  {
    if(SelectedSession == null || !SelectedSession.UnitVMs.All(a => a.Rate.HasValue))
    {
      return;
    }

    if(this.SelectedSession.WorkDate < sessionsBecomeAThing)
    {
      RateMessage = $"Cannot set rates for work done before {sessionsBecomeAThing:yyyy-MM-dd}";
    }
    else if(!this.SelectedSession.SessionId.HasValue)
    {
      RateMessage = "ERROR: no session ID found.";
    }
    else
    {
      // Activate 'editing mode'.
      isApproving = true;
      IsApproved = false;
    }

    raise();
  }

  /// <summary>
  /// Requires that neither approving nor working is active, that the farm user has the Payroll role
  /// or the app user has the SuperUser role, and that every unit of the session has a rate.
  /// </summary>
  private bool CanExecuteApprove()
  {
    if(this.isApproving || isWorking)
    {
      return false;
    }

    if(!app.FarmUser.IsInRole("Payroll") && !app.YummyUser.IsInRole("SuperUser"))
    {
      return false;
    }

    if(SelectedSession == null || !SelectedSession.UnitVMs.All(a => a.Rate.HasValue))
    {
      return false;
    }

    return true;
  }

  private async void ExecuteSubmit()
  {
    if(this.SelectedSession != null)
    {
      // Setting IsWorking first disables the approve and submit commands while the send is in
      // progress.
      IsWorking = true;

      var approvedRates = this.SelectedSession.GetApprovedRates();

      ApproveCommand.RaiseCanExecuteChanged();
      SubmitRateCommand.RaiseCanExecuteChanged();

      // Activate the message to the stream.
      var cmd = new Yummy.Payroll.Sessions.SetSessionRatesCommand(Guid.NewGuid(), SelectedSession.SessionId!.Value, approvedRates, app.YummyUser!.Username, DateTimeOffset.Now, this.ApprovedNotes);
      RateMessage = "setting rate...";
      OnPropertyChanged("RateMessage");
      var result = await this.messageStream.SendAsync(cmd);
      
      if(!result.Success)
      {
        RateMessage = result.Message;
        OnPropertyChanged("RateMessage");
      }
      else
      {
        this.ApprovedBy = cmd.ApprovedBy;
        this.ApprovedAt = cmd.ApprovedAt;
        // Ratios are saved to local config only after the message stream reports success.
        await SaveRatios(localConfig, SelectedSession);
        RateMessage = "";
        // Pairs each approved rate with the payable quantity of the unit that has the same name;
        // First throws if no unit matches.
        ratesApprovedSubject.OnNext(approvedRates.Select(a => (a.UnitName, (decimal?)a.Rate, (int)SelectedSession.UnitVMs.First(u => u.UnitName == a.UnitName).PayableQty)).ToArray());
      }

      // The working state lasts two more seconds before approving mode ends.
      await Task.Delay(2000);
    }

    isApproving = false;
    // IsApproved follows ApprovedAt, so a failed first submit leaves it false, while a failed
    // resubmit keeps the earlier approval.
    IsApproved = ApprovedAt.HasValue;
    IsWorking = false;
    raise();
  }

  /// <summary>
  /// Follows the ExecuteSubmit flow, but the command is keyed by division, location, activity and
  /// session title instead of the session ID, and nothing is emitted on RatesApproved.
  /// </summary>
  private async void ExecuteSubmitBaseRates()
  {
    if(this.SelectedSession != null)
    {
      IsWorking = true;

      var approvedRates = this.SelectedSession.GetApprovedRates();

      ApproveCommand.RaiseCanExecuteChanged();
      SubmitRateCommand.RaiseCanExecuteChanged();
      SubmitBaseRatesCommand.RaiseCanExecuteChanged();

      // Activate the message to the stream.
      var cmd = new Yummy.Payroll.Sessions.SetBaseRatesCommand(Guid.NewGuid(), SelectedSession.DivisionCode, SelectedSession.LocationId, SelectedSession.ActivityId, SelectedSession.SessionTitle, approvedRates, app.YummyUser!.Username, DateTimeOffset.Now, this.ApprovedNotes);
      RateMessage = "setting base rates...";
      OnPropertyChanged("RateMessage");
      var result = await this.messageStream.SendAsync(cmd);
      
      if(!result.Success)
      {
        RateMessage = result.Message;
        OnPropertyChanged("RateMessage");
      }
      else
      {
        this.ApprovedBy = cmd.ApprovedBy;
        this.ApprovedAt = cmd.ApprovedAt;
        await SaveRatios(localConfig, SelectedSession);
        RateMessage = "";
      }

      await Task.Delay(2000);
    }

    isApproving = false;
    IsApproved = ApprovedAt.HasValue;
    IsWorking = false;
    raise();
  }

  private bool CanExecuteSubmit()
  {
    return this.isApproving && !isWorking;
  }

  /// <summary>
  /// Starts with Clear, so a null session leaves the view empty, and a session of any other type
  /// throws.
  /// </summary>
  public void LoadSession(ISessionStats session, IEnumerable<PerfWorkerPay> perfRecords, IEnumerable<Yummy.Payroll.SessionRate> sessionRates, decimal referencePayRate)
  {
    Clear();

    this.referenceRate = referencePayRate;

    var ws = session as WorkSessionVM;
    if(ws != null)
    {
      SelectedSession = ws;

      if(subscriptions != null)
      {
        foreach(var ms in subscriptions)
        {
          ms.Dispose();
        }
      }

      subscriptions = SelectedSession.UnitVMs.Select(a => a.RateChanged.Subscribe(unit_RateChanged)).ToArray();

      // Compute fair rates for a session.
      var alg = new Yummy.Performance.HortAward2022();
      // Filtered performance figures feed the HortAward2022 calculation for the session's payable
      // variant.
      var perf = alg.ApplyFilter(perfRecords.Select(a => a.Perf));
      var calc = alg.CalculateRate(perf, ws.PayableVariantName);

      // The target pay is 15% above the reference; for example, 30.00 gives 34.50, which
      // GetPricePerUnit turns into a price per unit.
      decimal perfRate = referencePayRate * 1.15m;

      foreach(var unit in SelectedSession.UnitVMs)
      {
        UnitRates.Add(unit);

        var baseRate = sessionRates.FirstOrDefault(r => (r.UnitName == unit.UnitName))?.BaseRate;
        unit.SetBaseRate(baseRate);

        // Only units with no stored rate get the calculated price, formatted to two decimals, as
        // their input.
        if(sessionRates?.FirstOrDefault(a => a.UnitName == unit.UnitName)?.Rate is null)
        {
          unit.RateInput = $"{calc.GetPricePerUnit(perfRate):0.00}";
        }
      }

      // Copied into a list so that setRate can re-price the same records on later edits.
      this.perfRecords = new(perfRecords);

      var unitRates = SelectedSession.GetRates();

      for(int i = 0; i < this.perfRecords.Count; i++)
      {
        this.perfRecords[i].SetPayRate(unitRates, referencePayRate);
      }

      // Approval details come from the first stored rate, but only when every stored rate has a
      // value. An empty sequence passes All, but FirstOrDefault then yields null.
      ApprovedBy = sessionRates?.All(a => a.Rate.HasValue) ?? false ? sessionRates.FirstOrDefault()?.ApprovedBy : null;
      ApprovedAt = sessionRates?.All(a => a.Rate.HasValue) ?? false ? sessionRates.FirstOrDefault()?.ApprovedAt : null;
      ApprovedNotes = sessionRates?.All(a => a.Rate.HasValue) ?? false ? sessionRates.FirstOrDefault()?.Notes : null;
      IsApproved = ApprovedAt.HasValue;
    }
    else if(session != null)
    {
      throw new NotSupportedException("UnitRatesApprovalViewModel needs a WorkSessionVM as the ISessionStats");
    }

    isApproving = false;
    raise();
  }

  /// <summary>
  /// Refreshes the bindings of every approval property and re-queries the enabled state of all
  /// three commands.
  /// </summary>
  private void raise()
  {
    OnPropertyChanged("RateMessage");
    OnPropertyChanged("SelectedSession");
    OnPropertyChanged("ApprovedBy");
    OnPropertyChanged("ApprovedAt");
    OnPropertyChanged("ApprovedNotes");
    OnPropertyChanged("IsApproved");
    OnPropertyChanged("IsApproving");
    ApproveCommand.RaiseCanExecuteChanged();
    SubmitRateCommand.RaiseCanExecuteChanged();
    SubmitBaseRatesCommand.RaiseCanExecuteChanged();
  }

  /// <summary>
  /// After a 100 ms delay and a ratio recalculation, the pay records are re-priced from the session
  /// rates, or reset if any unit still lacks a rate.
  /// </summary>
  private async Task setRate()
  {
    await Task.Delay(100);
    this.SelectedSession.RecalculateRatios();

    if(this.SelectedSession.UnitVMs.Any(a => !a.Rate.HasValue))
    {
      // Reset value visibility
      for(int i = 0; i < this.perfRecords.Count; i++)
      {
        // The null rates with a multiplier of 1 clear each record's pricing until every unit has a
        // rate.
        this.perfRecords[i].SetPayRate(null, 1m);
      }
    }
    else
    {
      var unitRates = SelectedSession.GetRates();

      for(int i = 0; i < this.perfRecords.Count; i++)
      {
        // Uses the reference rate from LoadSession, or 1 if none was set.
        this.perfRecords[i].SetPayRate(unitRates, referenceRate.GetValueOrDefault(1m));
      }
    }
  }

  /// <summary>
  /// Reads ratios stored under the session's ratios key. A missing value, or one that fails to
  /// deserialise, yields a ratio of 1.0 for each unit.
  /// </summary>
  private static (string unitName, decimal ratio)[] GenerateRatios(Yummy.App.IAppConfig localConfig, WorkSessionVM work)
  {
    IYummySerializer ser = new JsonYummySerializer();
    string? valueString = localConfig.Get("workrateratios-" + work.GetRatiosKey());

    if(valueString == null)
    {
      // Comprise a new set of ratios.
      return work.UnitVMs.Select(a => (a.UnitName, 1.0m)).ToArray();
    }
    else
    {
      try
      {
        return ser.Deserialize<(string unitName, decimal ratio)[]>(valueString);
      }
      catch(Exception)
      {
        // Didn't work; default.
        return work.UnitVMs.Select(a => (a.UnitName, 1.0m)).ToArray();
      }
    }
  }

  /// <summary>
  /// Writes the session's current ratios as JSON under the same key that GenerateRatios reads, then
  /// persists the config.
  /// </summary>
  private static async Task SaveRatios(Yummy.App.IAppConfig localConfig, WorkSessionVM work)
  {
    IYummySerializer ser = new JsonYummySerializer();
    var ratios = work.GetRatios();
    var key = "workrateratios-" + work.GetRatiosKey();
    string s = ser.SerializeToString(ratios);
    localConfig.Set(key, s);
    await localConfig.Save();
  }

  /// <summary>
  /// Resets the approval state and the unit list but keeps the subscriptions and pay records, which
  /// LoadSession replaces.
  /// </summary>
  public void Clear()
  {
    SelectedSession = null;
    UnitRates.Clear();
    RateMessage = null;
    isApproving = false;
    IsApproved = false;
    ApprovedBy = null;
    ApprovedAt = null;
    ApprovedNotes = null;
    raise();
  }
}
