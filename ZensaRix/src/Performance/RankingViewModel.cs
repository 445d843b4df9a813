/*
 * Keeps a ranked list of workers' performance results and republishes the rows the user selects.
 * Load orders results by productivity score, highest first, and the selection command turns its
 * list parameter into an array and pushes it to WorkersSelected subscribers.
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

namespace ZensaRix.Performance
{
    public class RankingViewModel : BindableBase, IPerfRanking
    {
        private Subject<IEnumerable<PerfWorkerPay>> workersSubject =
            new Subject<IEnumerable<PerfWorkerPay>>();

        public RankingViewModel()
        {
            PerfResults = new ObservableCollection<PerfWorkerPay>();
            PerfResultsCV = new ListCollectionView(PerfResults);

            WorkersSelectedCommand = new DelegateCommand<object>(ExecuteWorkersSelected);
        }

        public ObservableCollection<PerfWorkerPay> PerfResults { get; private set; }
        public ListCollectionView PerfResultsCV { get; private set; }

        public IObservable<IEnumerable<PerfWorkerPay>> WorkersSelected { get { return workersSubject.AsObservable(); } }
        public DelegateCommand<object> WorkersSelectedCommand { get; private set; }
        private void ExecuteWorkersSelected(object param)
        {
            // Expects an IList whose items are all PerfWorkerPay, otherwise the cast throws;
            // ToArray copies the selection so later changes to that list do not alter what
            // subscribers received.
            var typedSelection = ((System.Collections.IList)param).Cast<PerfWorkerPay>().ToArray();
            selectionChanged(typedSelection);
        }

        public void Load(IEnumerable<PerfWorkerPay> perfResults)
        {
            PerfResults.Clear();
            // Highest ProductivityScore first, e.g. scores 80, 95 and 70 are listed as 95, 80, 70.
            foreach (var perf in perfResults.OrderByDescending(a => a.Perf.ProductivityScore))
            {
                PerfResults.Add(perf);
            }
        }

        public void Clear()
        {
            PerfResults.Clear();
        }

        private void selectionChanged(IEnumerable<PerfWorkerPay> selected)
        {
            workersSubject.OnNext(selected);
        }
    }
}
