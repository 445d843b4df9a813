/*
 * Edits the custom piecework batches of one week. Load fetches the piecemeal, non-archived
 * activities, the locations and the employees, and refreshes the new-batch form with them. It then
 * gets the organisation config for the week and rebuilds a row model per batch, computing its
 * statistics and subscribing to its requests. Every request becomes a command that Send posts on
 * the message stream. A successful send reloads the week, and a failed one only sets Message.
 * Changing WeekDate reloads the week. Row subscriptions are dropped on each rebuild and when the
 * page is left.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using GalviVan.UI;
using Yummy.App;
using Yummy.Central;
using Yummy.Employees;
using Yummy.List;
using Yummy.Types;
using Yummy.Work;

namespace ZensaRix.Work
{
    /// <summary>
    /// Custom piecework page: a new-batch form (AddBatchVM) and the week's batches
    /// (PieceworkBatchVM). What the rows ask for (add, edit, approve, delete, delete a record,
    /// set lunch) is sent as the matching piecemeal command, and the week is reloaded.
    /// </summary>
    public class CustomPieceworkBatchEditVM : NavigationViewModelBase
    {
        private readonly IWorkQuery workQuery;
        private readonly IEmployeeQuery employeeQuery;
        private readonly ILocationQuery locationQuery;
        private readonly IMessageStream messageStream;
        private readonly IOrgConfigQuery orgConfigQuery;
        private readonly ObservableCollection<PieceworkBatchVM> batches = new();
        /// <summary>
        /// Holds the subscriptions to the current rows' request streams, so they can be disposed
        /// before the rows are replaced.
        /// </summary>
        private readonly List<IDisposable> subscriptions = new();
        /// <summary>
        /// These start empty for AddBatch's construction. Load assigns new arrays to the fields,
        /// and that does not change what AddBatch already holds, so the new lists reach it through
        /// UpdateLists.
        /// </summary>
        private TimesheetActivity[] activities = Array.Empty<TimesheetActivity>();
        private Location[] locations = Array.Empty<Location>();
        private DateTime weekDate = DateTime.Today;
        private bool isLoading;
        private string message;

        public CustomPieceworkBatchEditVM(IWorkQuery workQuery, IEmployeeQuery employeeQuery, ILocationQuery locationQuery,
            IMessageStream messageStream, FarmAppSettings appSettings, IOrgConfigQuery orgConfigQuery)
        {
            Title = "Piecework";
            this.workQuery = workQuery;
            this.employeeQuery = employeeQuery;
            this.locationQuery = locationQuery;
            this.messageStream = messageStream;
            this.orgConfigQuery = orgConfigQuery;
            AddBatch = new AddBatchVM(new List<EmployeeSummary>(), activities, appSettings, locations);
            // This subscription is not kept in subscriptions, so Unsubscribe leaves it alone and
            // it lasts as long as the page model. Each saved form becomes an add command with a
            // new id.
            AddBatch.Saved.Subscribe(b => Send(new AddPiecemealBatchCommand(Guid.NewGuid(), b)));
            // The view sorts the batch rows with BatchComparer rather than in load order.
            BatchesCV = new ListCollectionView(batches) { CustomSort = new BatchComparer() };
            // Stepping by seven days keeps the same weekday. The WeekDate setter starts the
            // reload.
            PreviousWeekCommand = new DelegateCommand(() => WeekDate = WeekDate.AddDays(-7));
            NextWeekCommand = new DelegateCommand(() => WeekDate = WeekDate.AddDays(7));
        }

        public AddBatchVM AddBatch { get; }
        public ListCollectionView BatchesCV { get; }
        public DelegateCommand PreviousWeekCommand { get; }
        public DelegateCommand NextWeekCommand { get; }

        /// <summary>
        /// Every set reloads without awaiting and without comparing against the old value, so
        /// setting the same date still triggers a fetch.
        /// </summary>
        public DateTime WeekDate { get => weekDate; set { weekDate = value; OnPropertyChanged(nameof(WeekDate)); _ = Load(); } }
        public bool IsLoading { get => isLoading; private set { isLoading = value; OnPropertyChanged(nameof(IsLoading)); } }
        public string Message { get => message; private set { message = value; OnPropertyChanged(nameof(Message)); } }

        public override void OnNavigatedTo() => _ = Load();

        /// <summary>
        /// Dropping the row subscriptions on leaving stops them from sending commands while the
        /// page is away.
        /// </summary>
        public override void OnNavigatedFrom() => Unsubscribe();

        private async Task Load()
        {
            IsLoading = true;
            try
            {
                // Only piecemeal activities that are not archived are offered, both to the form
                // and to the rows.
                activities = (await workQuery.GetActivitiesAsync()).Where(a => a.IsPiecemeal && !a.Archived).ToArray();
                locations = (await locationQuery.GetAllAsync()).ToArray();
                AddBatch.UpdateLists(await employeeQuery.GetAllAsync(), activities, locations);
                // The config is fetched before the rows are built because RecalculateStatistics on
                // each row needs it.
                var config = await orgConfigQuery.GetCurrentConfig(weekDate);
                // The old subscriptions are disposed before the rows are cleared, so rows from the
                // previous load cannot send any more commands.
                Unsubscribe();
                batches.Clear();
                foreach (var b in await workQuery.GetCustomPiecemealBatchesForWeekAsync(weekDate))
                {
                    var vm = new PieceworkBatchVM(b, activities, locations);
                    vm.RecalculateStatistics(config);
                    // Each iteration declares its own vm, so every lambda converts and sends its
                    // own batch.
                    subscriptions.Add(vm.ApprovalRequested.Subscribe(_ => Send(new ApprovePiecemealBatchCommand(Guid.NewGuid(), vm.ToPieceworkBatch()))));
                    subscriptions.Add(vm.SaveEditedRequested.Subscribe(_ => Send(new EditPiecemealBatchCommand(Guid.NewGuid(), vm.ToPieceworkBatch()))));
                    subscriptions.Add(vm.DeleteRequested.Subscribe(_ => Send(new DeletePiecemealBatchCommand(Guid.NewGuid(), vm.ToPieceworkBatch()))));
                    subscriptions.Add(vm.DeleteRecordRequested.Subscribe(r => Send(new DeletePiecemealRecordCommand(Guid.NewGuid(), r.batch, r.recordToDelete))));
                    subscriptions.Add(vm.SetLunchTimeRequested.Subscribe(l =>
                    {
                        // The lunch in hours becomes minutes; for example 0.5 gives 30. The edited
                        // batch is then sent as an edit.
                        vm.LunchTimeMinutes = (decimal)l.lunch * 60m;
                        Send(new EditPiecemealBatchCommand(Guid.NewGuid(), vm.ToPieceworkBatch()));
                    }));
                    batches.Add(vm);
                }
                Message = null;
            }
            catch (Exception ex)
            {
                // If a query throws partway through, the rows added so far stay in the list and
                // the error text replaces Message.
                Message = "Loading piecework failed: " + ex.Message;
            }
            IsLoading = false;
        }

        /// <summary>
        /// Runs without being awaited by its callers. On success the whole week reloads, which
        /// rebuilds the rows and their subscriptions. On failure the rows keep their local state
        /// and Message shows the reason.
        /// </summary>
        private async void Send<T>(T command) where T : IMessage
        {
            var result = await messageStream.SendAsync(command);
            if (!result.Success) { Message = "Saving failed: " + result.Message; return; }
            await Load();
        }

        /// <summary>
        /// Clearing after disposing keeps the list from growing and from disposing the same
        /// subscriptions twice.
        /// </summary>
        private void Unsubscribe()
        {
            subscriptions.ForEach(s => s.Dispose());
            subscriptions.Clear();
        }
    }
}
