/*
 * Wraps one week's PayrunSummary and loads on demand the employees still awaiting pay for that
 * week and the piece rates from its work sessions. LoadPending runs at most one query at a time
 * and, once Pending is set, returns without querying again; the rows are sorted by contractor then
 * employee and also summarised into Pending. LoadSessions rebuilds PieceRates by querying sessions
 * day by day across the week. GetRidOfThese lets the caller drop paid rows without a reload.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Payroll;
using Yummy.Payroll.Sessions;
using Yummy.Performance;
using Yummy.Types;

namespace ZensaRix.Payroll
{
    public class PayrunWithPendingVM : BindableBase
    {
        private IPayrunQuery payrunQuery;
        private ISessionQuery sessionQuery;
        private PayrunSummary payrun;
        /// <summary>
        /// Null until LoadPending succeeds; a non-null value marks this week as loaded.
        /// </summary>
        private PayrunSummary? pending;
        public ObservableCollection<PieceRate> PieceRates { get; private set; } = new();
        private ObservableCollection<EmployeePayPendingLocation> paysPending;
        private bool isLoading;
        private bool isLoadingSessions;
        /// <summary>
        /// The in-flight load, handed back to callers that ask while isLoading is true.
        /// </summary>
        private Task? loadPendingTask;
        public PayrunWithPendingVM(PayrunSummary payrun, IPayrunQuery payrunQuery, ISessionQuery sessionQuery)
        {
            this.payrun = payrun;
            this.payrunQuery = payrunQuery;
            this.sessionQuery = sessionQuery;
            paysPending = new ObservableCollection<EmployeePayPendingLocation>();
            pending = null;
        }
        public PayrunSummary Payrun 
        {
            get { return payrun; } 
            private set 
            { 
                payrun = value;
                OnPropertyChanged(nameof(Payrun));
            }
        }
        public PayrunSummary? Pending
        { 
            get { return pending; } 
            private set 
            { 
                pending = value;
                OnPropertyChanged(nameof(Pending));
            } 
        }

        public ObservableCollection<EmployeePayPendingLocation> PaysPending
        {
            get { return paysPending; }
        }

        public bool IsLoading 
        {
            get { return isLoading; }
            private set
            {
                isLoading = value;
                OnPropertyChanged(nameof(IsLoading));                
            }
        }
        /// <summary>
        /// True only before a load is running or has succeeded.
        /// </summary>
        public bool CanLoad => !isLoading && pending is null;

        public bool IsLoadingSessions
        {
            get { return this.isLoadingSessions; }
            private set
            {
                this.isLoadingSessions = value;
                this.OnPropertyChanged(nameof(IsLoadingSessions));
            }
        }

        public bool CanLoadSessions
        {
            // Only blocks overlapping loads; after one finishes, another can run and replaces the
            // rates.
            get { return this.isLoadingSessions == false; }
        }

        /// <summary>
        /// Returns a completed task once loaded and the same running task to concurrent callers, so
        /// two callers cause one query.
        /// </summary>
        public Task LoadPending()
        {
            if (pending is not null)
                return Task.CompletedTask;
            if(isLoading == true)
                return loadPendingTask;
            this.loadPendingTask = this.loadPendingInternal();
            return loadPendingTask;
        }

        private async Task loadPendingInternal()
        {
            // The finally resets IsLoading even if the query throws; Pending then stays null, so
            // the next LoadPending retries.
            IsLoading = true;
            try
            {
            paysPending.Clear();
            var sortedPays = (await payrunQuery.GetEmployeesPayPendingLocationAsync(payrun.PayrollWeek))
                .OrderBy(a => a.ContractorName)
                .ThenBy(b => b.EmployeeId);
            // The summary is computed from the same sorted rows that fill the list.
            this.Pending = PayrunSummary.FromPaysPending(payrun.PayrollWeek, sortedPays);
            foreach(var ee in sortedPays)
            {
                paysPending.Add(ee);
            }
            }
            finally
            {
                IsLoading = false;
            }
        }

        public async Task LoadSessions()
        {
            if(this.CanLoadSessions == false) return;
            this.IsLoadingSessions = true;
            try
            {
            // Cleared first; this collection is shared with the overview's PieceRates, so the
            // screen empties before rebuilding.
            this.PieceRates.Clear();
            DateTime workDate = payrun.PayrollWeek.StartDate;
            // Inclusive of EndDate with one awaited query per day, e.g. seven queries for a
            // seven-day week.
            while (workDate <= payrun.PayrollWeek.EndDate)
            {
                var q = await sessionQuery.GetSessionsAsync(workDate);
                var a = WorkSessionVM.GetDailySessions(q.Result);
                foreach (var w in a)
                {
                    foreach (var u in w.UnitVMs)
                    {
                        // One PieceRate per unit of each daily session, with id -1 and the last
                        // three fields left null.
                        PieceRate pr = new PieceRate(
                            -1,
                            w.WorkDate,
                            w.DivisionCode,
                            w.DivisionName,
                            w.LocationId,
                            w.LocationName,
                            w.ActivityId,
                            w.ActivityName, 
                            w.SessionTitle,
                            u.UnitName,
                            u.PayableQty,
                            u.Rate,
                            u.PayBy,
                            u.PayableVariantName,
                            null,
                            null,
                            null);
                            this.PieceRates.Add(pr);
                    }               
                }
                workDate = workDate.AddDays(1);
            }            
            }
            finally
            {
                this.IsLoadingSessions = false;
            }
        }

        public void GetRidOfThese(EmployeePayPendingLocation[] eppsToGo)
        {
            // Matching uses the collection's equality; rows not present are ignored.
            foreach (var epp in eppsToGo)
                paysPending.Remove(epp);
        }
            
    }
}
