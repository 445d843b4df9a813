/*
 * Keeps the session given to LoadSession. For the first selected worker it fills Records with that
 * worker's events in recorded order, pairing each with the session unit of the same name.
 * Selecting a record loads it into the editor together with the worker's performance. Clearing the
 * selection, choosing other workers or clearing the session empties the editor.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Yummy.List;
using Yummy.Performance;
using Yummy.Types;
using Yummy.Work;
using ZensaRix.Performance.PerfPage;

namespace ZensaRix.Performance
{
    /// <summary>
    /// Lists the recorded events (weigh-ins, counts) of the selected worker in the session;
    /// choosing one hands it to the record editor, where the page has one.
    /// </summary>
    public class WorkerPerfRecordsVM : BindableBase, IWorkerAction
    {
        private readonly IPerfRecordEditor editor;
        private ISessionStats session;
        private PerfWorkerPay worker;
        private PerfEventRecordDisplay selectedRecord;

        public WorkerPerfRecordsVM(IMessageStream messageStream, IActivityQuery activityQuery, ILocationQuery locationQuery, IPerfRecordEditor editor)
        {
            this.editor = editor;
        }

        public string Title => "Records";
        public IPerfRecordEditor Editor => editor;
        public PerfWorkerPay Worker => worker;
        public ObservableCollection<PerfEventRecordDisplay> Records { get; } = new();

        public PerfEventRecordDisplay SelectedRecord
        {
            get => selectedRecord;
            set
            {
                selectedRecord = value;
                RaisePropertyChanged(nameof(SelectedRecord));
                // With no editor, choosing a record only changes SelectedRecord.
                if (value == null) editor?.Clear();
                else editor?.LoadEvent(value, worker.Perf);
            }
        }

        public Task LoadSession(ISessionStats session, IEnumerable<PerfWorkerPay> perfRecords)
        {
            this.session = session;
            // A new session drops the current worker, and the list stays empty until SelectWorkers
            // is called again.
            SelectWorkers(null);
            return Task.CompletedTask;
        }

        /// <summary>Shows the records of the first selected worker.</summary>
        public void SelectWorkers(IEnumerable<PerfWorkerPay> selected)
        {
            worker = selected?.FirstOrDefault();
            RaisePropertyChanged(nameof(Worker));
            // The selection is dropped before the list is emptied, so the editor is cleared before
            // its record leaves Records.
            SelectedRecord = null;
            Records.Clear();
            if (worker == null || session == null) return;
            var units = session.GetUnits();
            foreach (var e in worker.Perf.GetEvents().OrderBy(e => e.RecordedAt))
                Records.Add(new PerfEventRecordDisplay(e, units.FirstOrDefault(u => u.UnitName == e.UnitName)));
        }

        public void Clear()
        {
            session = null;
            SelectWorkers(null);
        }
    }
}
