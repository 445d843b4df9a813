/*
 * Shows the units of a work session for totals display. LoadSession clears the view, then binds a
 * WorkSessionVM and copies its units into UnitRates. The pay records, rates and reference rate
 * passed to it are not used.
 */
#nullable enable

using Yummy.Performance;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Yummy.App;
using Yummy.Serialisation;
using Yummy.Types;

namespace ZensaRix.Performance;

/// <summary>
/// A view-model for displaying totals of units picked.
/// </summary>
public class UnitTotalsDisplayViewModel : BindableBase, IPerfUnitPresenter
{
  private readonly IMessageStream messageStream;
  private readonly FarmAppSettings app;
  private readonly Yummy.App.IAppConfig localConfig;
  private bool hasStarted = false;
  private decimal? referenceRate = null;

  public UnitTotalsDisplayViewModel()
  {
    WorkDate = DateTime.Today;
    UnitRates = new ObservableCollection<WorkSessionUnitVM>();
  }

  public UnitTotalsDisplayViewModel(IMessageStream messageStream, FarmAppSettings app)
  {
    this.messageStream = messageStream;
    this.app = app;
    this.localConfig = app.LocalConfig;
    UnitRates = new ObservableCollection<WorkSessionUnitVM>();
  }

  //---

  public WorkSessionVM SelectedSession { get; private set; }

  public ObservableCollection<WorkSessionUnitVM> UnitRates { get; private set; }

  public DateTime WorkDate { get; private set; }

  /// <summary>
  /// A null session leaves the view empty, and a non-null session of any other type throws.
  /// </summary>
  public void LoadSession(ISessionStats session, IEnumerable<PerfWorkerPay> perfRecords, IEnumerable<Yummy.Payroll.SessionRate> sessionRates, decimal referencePayRate)
  {
    Clear();

    var ws = session as WorkSessionVM;
    if(ws != null)
    {
      SelectedSession = ws;

      foreach(var unit in SelectedSession.UnitVMs)
      {
        UnitRates.Add(unit);
      }
    }
    else if(session != null)
    {
      throw new NotSupportedException("UnitRatesApprovalViewModel needs a WorkSessionVM as the ISessionStats");
    }

    raise();
  }

  /// <summary>
  /// Only SelectedSession is announced here; UnitRates reports its own changes through its
  /// collection events.
  /// </summary>
  private void raise()
  {
    OnPropertyChanged("SelectedSession");
  }

  public void Clear()
  {
    SelectedSession = null;
    UnitRates.Clear();
    raise();
  }
}
