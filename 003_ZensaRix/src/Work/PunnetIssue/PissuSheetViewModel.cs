using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Data;
using GalviVan.UI;
using Yummy.Central;
using Yummy.List;
using Yummy.Packing.PunnetIssue;
using Yummy.Types;

namespace ZensaRix.Work.PunnetIssue
{
    /// <summary>
    /// The punnet issue sheet of one week: a row per packer (EmployeePunnetIssueWeek) with the
    /// week's days as columns. Choosing a day publishes GoDay; Done returns to the status view.
    /// </summary>
    public class PissuSheetViewModel : NavigationViewModelBase
    {
        private readonly ObservableCollection<EmployeePunnetIssueWeek> data = new();
        private readonly Subject<DateTime> goDay = new();

        public PissuSheetViewModel(IMessageStream messageStream, Organisation org)
        {
            DataCV = new ListCollectionView(data);
            GoDayCommand = new DelegateCommand<DateTime?>(d => { if (d.HasValue) goDay.OnNext(d.Value); });
            DoneCommand = new DelegateCommand(() => stateSubject.OnNext(ScreenStates.Done));
        }

        public ListCollectionView DataCV { get; }
        public YummyWeek Week { get; private set; }
        public PunnetIssuePayRunConfig Config { get; private set; }
        public PunnetType[] PunnetTypes { get; private set; } = Array.Empty<PunnetType>();
        public DateTime[] Days => Week == null ? Array.Empty<DateTime>() : Enumerable.Range(0, 7).Select(i => Week.Date.AddDays(i)).ToArray();

        public DelegateCommand<DateTime?> GoDayCommand { get; }
        public DelegateCommand DoneCommand { get; }

        public IObservable<DateTime> GoDay => goDay.AsObservable();

        public void Load(YummyWeek week, PunnetIssuePayRunConfig config, IEnumerable<EmployeePunnetIssueWeek> issueWeeks, PunnetType[] punnetTypes)
        {
            Week = week;
            Config = config;
            PunnetTypes = punnetTypes;
            data.Clear();
            foreach (var w in issueWeeks.OrderBy(w => w.EmployeeName)) data.Add(w);
            OnPropertyChanged(nameof(Week));
            OnPropertyChanged(nameof(Days));
            OnPropertyChanged(nameof(PunnetTypes));
        }
    }
}
