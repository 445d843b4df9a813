/*
 * Holds the work sessions listed for a period, a collection view over them and per-unit totals,
 * and publishes the session the user picks. LoadSessions refills Sessions and rebuilds
 * WorkUnitTotals. A change of the view's current item, including one made by SelectFirst, pushes
 * that item onto SessionSelected. The new-session command sends a create command through the
 * message stream and, on success, appends a local session built from the accepted event, reporting
 * progress through Message.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Data;
using Yummy.Performance;
using Yummy.List;
using Yummy.App;
using Yummy.Types;
using Yummy.Work;

namespace ZensaRix.Performance
{
    public class PerfSessionsViewModel : BindableBase, IPerfSessions
    {
        public ObservableCollection<WorkSessionUnit> WorkUnitTotals { get; private set; } = 
            new ObservableCollection<WorkSessionUnit>();
        /// <summary>
        /// Backs SessionSelected; as a plain Subject it keeps no last value, so a subscriber only
        /// sees selections made after it subscribes.
        /// </summary>
        private Subject<ISessionStats> selectedSubject = new Subject<ISessionStats>();
        private readonly IMessageStream messageStream;
        private readonly FarmAppSettings app;
        private string message;

        /// <summary>
        /// Builds the collection and its view and hooks CurrentChanged, so every later change of
        /// current item is published; the other constructor chains here first.
        /// </summary>
        public PerfSessionsViewModel()
        {
            Sessions = new ObservableCollection<ISessionStats>();
            SessionsCV = new ListCollectionView(Sessions);
            SessionsCV.CurrentChanged += SessionsCV_CurrentChanged;
        }

        /// <summary>
        /// Only this constructor sets messageStream, app and NewSessionCommand; with the
        /// parameterless one they stay null.
        /// </summary>
        public PerfSessionsViewModel(IMessageStream messageStream, FarmAppSettings app) : this()
        {
            this.messageStream = messageStream;
            this.app = app;
            NewSessionCommand = new DelegateCommand<object>(ExecuteNewSession);
        }

        private void SessionsCV_CurrentChanged(object sender, EventArgs e)
        {
            // An item that is not a WorkSessionVM, or no current item at all, is published as
            // null, so subscribers must accept null.
            var vm = SessionsCV.CurrentItem as WorkSessionVM;
            selectedSubject.OnNext(vm);
        }

        public ObservableCollection<ISessionStats> Sessions { get; private set; }

        public ListCollectionView SessionsCV { get; private set; }

        public IObservable<ISessionStats> SessionSelected { get { return selectedSubject.AsObservable(); } }

        /// <summary>
        /// These three are computed from Sessions on each read, so nothing notifies for them by
        /// itself; LoadSessions raises their change events.
        /// </summary>
        public string MainUnitNamePlural { get => PunnetType.Pluralise(MainUnitName); }

        public string MainUnitName { get => WorkSessionVM.GetMainVariantName(Sessions.Cast<WorkSessionVM>()); }

        /// <summary>
        /// Sums PayableQty and formats it with group separators and no decimals, e.g. 1234.6 shows
        /// as 1,235 in an English culture.
        /// </summary>
        public string MainUnitQty { get => Sessions?.Cast<WorkSessionVM>().Sum(a => a.PayableQty).ToString("N0"); }

        public DelegateCommand<object> NewSessionCommand { get; private set; }
        public string Message
        {
            get { return message; }
            set { message = value; RaisePropertyChanged("Message"); }
        }

        /// <summary>
        /// Starts a new session now at the place, activity and title of the given (or current)
        /// session; once sent it is listed without an id until the sessions are loaded again.
        /// </summary>
        private async void ExecuteNewSession(object param)
        {
            // The command parameter takes precedence; without one the view's current item is
            // copied, and with neither nothing happens.
            var from = param as ISessionStats ?? SessionsCV.CurrentItem as ISessionStats;
            if (from == null)
                return;
            // The start time keeps the copied session's work date but takes the current clock
            // time, e.g. a work date with the clock at 14:25 gives that date at 14:25; two fresh
            // Guids are generated for the command.
            var cmd = new CreateSessionCommand(Guid.NewGuid(), Guid.NewGuid(), from.WorkDate, from.SessionTitle, from.DivisionCode,
                from.LocationId, from.ActivityId, app.StationName, from.WorkDate.Date.Add(DateTime.Now.TimeOfDay), null, DateTimeOffset.Now, app.Org.Code, null);
            Message = "creating session...";
            var result = await messageStream.SendAsync(cmd);
            // On failure only Message changes; nothing is added to Sessions.
            if (!result.Success)
            {
                Message = "error: " + result.Message;
                return;
            }
            // The accepted event supplies the title, date, division, location, activity and times;
            // the display names and Table still come from the source session.
            var e = cmd.Accept();
            Sessions.Add(new WorkSessionVM(new[] { new WorkSession(null, e.SessionTitle, e.WorkDate, e.DivisionCode, from.DivisionName, e.LocationId, from.LocationName,
                e.ActivityId, from.ActivityName, null, null, new WorkSessionUnit[0], 0, e.StartTime, e.FinishTime, true, from.Table) }));
            Message = "new session created";
        }
        public void LoadSessions(IEnumerable<ISessionStats> sessions)
        {
            Sessions.Clear();
            // Ordered by division name descending, then location name ascending; the view follows
            // this insertion order.
            foreach (var sess in sessions.OrderByDescending(a => a.DivisionName).ThenBy(a => a.LocationName))
            {
                Sessions.Add(sess);
            }
            // The unit name, its plural and the quantity are computed getters, so their change
            // events are raised once the refill is done.
            RaisePropertyChanged("MainUnitName");
            RaisePropertyChanged("MainUnitNamePlural");
            RaisePropertyChanged("MainUnitQty");

            displayPeriodTotals();
        }

        public void SelectFirst()
        {
            // Only moves when there is a session; a move fires CurrentChanged and so publishes the
            // first session.
            if (Sessions.Any())
            {
                SessionsCV.MoveCurrentToFirst();
            }
        }
        public void Clear()
        {
            Sessions.Clear();
            WorkUnitTotals.Clear();
        }

        private void displayPeriodTotals()
        {
            WorkUnitTotals.Clear();

            // Flattens the units of every session; units whose pay variants all have zero
            // quantity, or that have no variants, are dropped before GroupByUnit combines the rest
            // into one total per unit.
            var variants = Sessions.SelectMany(s => s.GetUnits())
                .ToList();
            var filteredVariants = variants.Where(a => a.PayVariants.Any(v => v.Quantity != 0));

            var units = WorkSessionUnit.GroupByUnit(filteredVariants);

            foreach (var u in units)
            {
                WorkUnitTotals.Add(u);
            }
        }
    }
}
