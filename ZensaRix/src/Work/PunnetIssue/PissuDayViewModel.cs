using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GalviVan.UI;
using Yummy.Central;
using Yummy.List;
using Yummy.Packing.PunnetIssue;
using Yummy.Types;

namespace ZensaRix.Work.PunnetIssue
{
    /// <summary>The punnet issue day view; Done returns to the status view.</summary>
    public class PissuDayViewModel : NavigationViewModelBase
    {
        private readonly IMessageStream messageStream;
        private readonly List<IDisposable> subscriptions = new();
        private readonly Subject<bool> refresh = new();
        private int? locationId;
        private PackingPunnet[] weekEvents = Array.Empty<PackingPunnet>();
        private string message;

        public PissuDayViewModel(IMessageStream messageStream, Organisation org)
        {
            this.messageStream = messageStream;
            DoneCommand = new DelegateCommand(() => stateSubject.OnNext(ScreenStates.Done));
            QuitCommand = new DelegateCommand<PissuDayRow>(ExecuteQuit);
            EraseCommand = new DelegateCommand<PunnetType>(ExecuteErase);
        }

        public DelegateCommand DoneCommand { get; }
        public DelegateCommand<PissuDayRow> QuitCommand { get; }
        public DelegateCommand<PunnetType> EraseCommand { get; }

        public DateTime Day { get; private set; }
        public PunnetType[] PunnetTypes { get; private set; } = Array.Empty<PunnetType>();
        public ObservableCollection<PissuDayRow> Rows { get; } = new();
        public string Message { get => message; private set { message = value; OnPropertyChanged(nameof(Message)); } }

        /// <summary>Asks for the week to be loaded again after a quit or an erase was sent.</summary>
        public IObservable<bool> Refresh => refresh.AsObservable();

        /// <summary>
        /// Shows each packer's issues on the day; a corrected count is sent as the row's event.
        /// </summary>
        public void Load(DateTime day, PunnetIssuePayRunConfig config, IEnumerable<EmployeePunnetIssueWeek> issueWeeks, int? locationId, IEnumerable<PackingPunnet> weekEvents)
        {
            Day = day;
            PunnetTypes = config.PunnetTypes;
            this.locationId = locationId;
            this.weekEvents = weekEvents.ToArray();
            subscriptions.ForEach(a => a.Dispose());
            subscriptions.Clear();
            Rows.Clear();
            foreach (var w in issueWeeks.OrderBy(w => w.EmployeeName))
            {
                subscriptions.Add(w.Changed.Subscribe(send));
                Rows.Add(new PissuDayRow(w, w.IssueDays.FirstOrDefault(d => d.Date.Date == day.Date)));
            }
            Message = null;
            OnPropertyChanged(nameof(Day));
            OnPropertyChanged(nameof(PunnetTypes));
        }

        private async void send(IEnvelope<IYummyEvent> env)
        {
            var result = await PissuUITools.SendChangeAsync(messageStream, env);
            Message = result.Success ? null : "Saving failed: " + result.Message;
        }

        /// <summary>
        /// The packer hands back the stock held: the closings when any is set, else the openings
        /// (as PackerPunnetIssueDay.Quit reads them).
        /// </summary>
        private async void ExecuteQuit(PissuDayRow row)
        {
            if (row == null) return;
            if (!locationId.HasValue) { Message = "Choose a location on the status page"; return; }
            var held = row.Week.Closings.Any(c => c.Count > 0) ? row.Week.Closings : row.Week.Openings;
            var stock = held.Select(c => new PunnetCountRecord(c.PunnetTypeId, c.PunnetDescription, c.Count)).ToArray();
            if (await sendMessage(new QuitPackerCommand(Guid.NewGuid(), row.Week.EmployeeId, locationId.Value, Day, stock)))
                refresh.OnNext(true);
        }

        /// <summary>
        /// Once the server has erased them, the accepted event (it stays local) has the local store
        /// drop the day's balances of the type, as PunnetIssueLocalQuery does with it.
        /// </summary>
        private async void ExecuteErase(PunnetType punnetType)
        {
            if (punnetType == null) return;
            var cmd = new ErasePissuePunnetCommand(Guid.NewGuid(), Day, punnetType.PunnetTypeId, null);
            if (!await sendMessage(cmd)) return;
            var removed = weekEvents.Where(a => a.IsBalance && a.PunnetTypeId == punnetType.PunnetTypeId && a.IssuedAt.Date == Day.Date)
                .Select(a => a.PackingPunnetsId);
            if (await sendMessage(cmd.Accept(removed)))
                refresh.OnNext(true);
        }

        private async System.Threading.Tasks.Task<bool> sendMessage<T>(T message) where T : IMessage
        {
            var result = await messageStream.SendAsync(message);
            if (!result.Success) Message = "Saving failed: " + result.Message;
            return result.Success;
        }
    }

    /// <summary>A packer's week and that packer's issues on the day shown (null when none).</summary>
    public record PissuDayRow(EmployeePunnetIssueWeek Week, DailyIssueViewModel Issue);
}
