/*
 * Holds a ranked list of worker performance results for data binding and publishes whichever rows
 * a view selects. Load replaces the collection's contents, sorted by productivity score from
 * highest to lowest, and PerfResultsCV is a view over that same collection. The selection command
 * copies its argument into an array and pushes it to WorkersSelected subscribers.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Data;
using Yummy.Performance;
using Yummy.Picking;

namespace ZensaRix.Performance
{
    public class PickRankViewModel : BindableBase, IPerfRanking
    {
        public System.Collections.ObjectModel.ObservableCollection<PerfWorkerPay> PerfResults { get; private set; }
        public ListCollectionView PerfResultsCV { get; private set; }

        /// <summary>
        /// Subscribers reach this subject only through AsObservable, so they cannot push values
        /// into it themselves.
        /// </summary>
        Subject<IEnumerable<PerfWorkerPay>> workersSubject = new Subject<IEnumerable<PerfWorkerPay>>();
        public IObservable<IEnumerable<PerfWorkerPay>> WorkersSelected => workersSubject.AsObservable();

        public DelegateCommand<object> WorkersSelectedCommand { get; private set; }

        public PickRankViewModel()
        {

            PerfResults = new System.Collections.ObjectModel.ObservableCollection<PerfWorkerPay>();
            PerfResultsCV = new ListCollectionView(PerfResults);
            WorkersSelectedCommand = new DelegateCommand<object>(ExecuteWorkersSelected);
        }

        private void ExecuteWorkersSelected(object param)
        {
            // The parameter must be a non-null IList whose items are all PerfWorkerPay; copying it
            // to an array fixes the selection as it was at this moment.
            var selected = (((System.Collections.IList)param).Cast<PerfWorkerPay>()).ToArray();
            selectionChanged(selected);
        }

        public void Load(IEnumerable<PerfWorkerPay> perfResults)
        {
            PerfResults.Clear();
            // Clearing first means each call replaces the previous ranking rather than adding to
            // it.
            foreach (var it in perfResults.OrderByDescending(a => a.Perf.ProductivityScore))
            {
                PerfResults.Add(it);
            }
        }
        public void Clear()
        {
            PerfResults.Clear();
        }
        void selectionChanged(IEnumerable<PerfWorkerPay> selected)
        {
            workersSubject.OnNext(selected);
        }

    }
}
