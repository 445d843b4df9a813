/*
 * Shows one week of punnet issues, one row per packer ordered by name, with the seven days as
 * columns. Load replaces the week, config, punnet types and rows. It resubscribes to each row's
 * Changed stream, so a corrected count is sent through PissuUITools.SendChangeAsync and any
 * failure shows in Message. Choosing a day pushes that date to GoDay subscribers, and Done pushes
 * ScreenStates.Done on the screen state stream.
 */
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
        private readonly IMessageStream messageStream;
        private readonly List<IDisposable> subscriptions = new();
        private string message;

        public PissuSheetViewModel(IMessageStream messageStream, Organisation org)
        {
            this.messageStream = messageStream;
            DataCV = new ListCollectionView(data);
            // A null day from the view is ignored, so GoDay only ever carries real dates.
            GoDayCommand = new DelegateCommand<DateTime?>(d => { if (d.HasValue) goDay.OnNext(d.Value); });
            DoneCommand = new DelegateCommand(() => stateSubject.OnNext(ScreenStates.Done));
        }

        public ListCollectionView DataCV { get; }
        public YummyWeek Week { get; private set; }
        public PunnetIssuePayRunConfig Config { get; private set; }
        public PunnetType[] PunnetTypes { get; private set; } = Array.Empty<PunnetType>();
        /// <summary>
        /// Seven consecutive dates from Week.Date. If Week.Date is a Monday, the columns run Monday
        /// to Sunday. Before the first Load it is empty.
        /// </summary>
        public DateTime[] Days => Week == null ? Array.Empty<DateTime>() : Enumerable.Range(0, 7).Select(i => Week.Date.AddDays(i)).ToArray();

        public string Message { get => message; private set { message = value; OnPropertyChanged(nameof(Message)); } }

        public DelegateCommand<DateTime?> GoDayCommand { get; }
        public DelegateCommand DoneCommand { get; }

        public IObservable<DateTime> GoDay => goDay.AsObservable();

        public void Load(YummyWeek week, PunnetIssuePayRunConfig config, IEnumerable<EmployeePunnetIssueWeek> issueWeeks, PunnetType[] punnetTypes)
        {
            Week = week;
            Config = config;
            PunnetTypes = punnetTypes;
            data.Clear();
            // The previous rows' subscriptions are disposed so that edits to old rows are no
            // longer sent.
            subscriptions.ForEach(a => a.Dispose());
            subscriptions.Clear();
            // A corrected opening, issue or closing count becomes an event on the row's Changed.
            foreach (var w in issueWeeks.OrderBy(w => w.EmployeeName))
            {
                subscriptions.Add(w.Changed.Subscribe(send));
                data.Add(w);
            }
            // Days depends on Week, so it is raised as well for the columns to rebuild.
            OnPropertyChanged(nameof(Week));
            OnPropertyChanged(nameof(Days));
            OnPropertyChanged(nameof(PunnetTypes));
        }

        /// <summary>
        /// Runs without being awaited for each change. A later success clears an earlier failure
        /// message.
        /// </summary>
        private async void send(IEnvelope<IYummyEvent> env)
        {
            var result = await PissuUITools.SendChangeAsync(messageStream, env);
            Message = result.Success ? null : "Saving failed: " + result.Message;
        }
    }
}
