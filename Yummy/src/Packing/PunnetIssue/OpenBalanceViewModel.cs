/*
 * Holds the opening balance of one punnet type, taken from its opening events, along with the
 * previous closing quantity and date. GetOpenings builds one view model per punnet type. Apply
 * adds a newer event and re-reads Count, which is the quantity of the first event. Override starts
 * equal to Count, and changing it notifies Overridden subscribers with this view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Packing.PunnetIssue
{
    public class OpenBalanceViewModel : BindableBase
    {
        private Subject<OpenBalanceViewModel> overrideSubject = new Subject<OpenBalanceViewModel>();

        public OpenBalanceViewModel(PunnetType pun, PackingPunnet[] events, int? previousClose, DateTime? previousCloseDate)
        {
            PunnetTypeId = pun.PunnetTypeId;
            PunnetDescription = pun.PayslipDesc;
            this.events = new ObservableCollection<PackingPunnet>(events);
            this.prevCloseQty = previousClose;
            this.prevCloseDate = previousCloseDate;
            readCount();
        }

        public int PunnetTypeId { get; private set; }
        public string PunnetDescription { get; private set; }

        int? prevCloseQty;
        DateTime? prevCloseDate;
        int _count;

        public int Count
        {
            get { return _count; }
            private set
            {
                SetProperty(ref _count, value);
            }
        }

        int countOverride;

        public int Override
        {
            get { return countOverride; }
            set { setOverride(value); }
        }
        ObservableCollection<PackingPunnet> events;

        public ObservableCollection<PackingPunnet> Events
        {
            get { return events; }
        }

        public int? PreviousClose
        {
            get { return prevCloseQty; }
        }

        public DateTime? PreviousCloseDate
        {
            get { return prevCloseDate; }
        }

        private void setOverride(int newCount)
        {
            // Equal values are ignored, so Overridden fires only on a real change.
            if (newCount == countOverride)
                return;//no actual change
            countOverride = newCount;
            overrideSubject.OnNext(this);
        }

        public IObservable<OpenBalanceViewModel> Overridden
        {
            get
            {
                return overrideSubject.AsObservable();
            }
        }

        public void Apply(PackingPunnet e)
        {
            // The event goes in at index 0 because readCount takes the count from the first event,
            // which is treated as the newest.
            events.Insert(0, e);
            readCount();
        }

        void readCount()
        {
            if (events.Count == 0)
            {
                Count = 0;
            }
            else
            {
                if (events[0].IsOpening())
                    Count = events[0].Quantity;
                else throw new Exception("not an opening");
            }
            // Re-reading the count discards any override, so after Apply the override equals the
            // new count without notifying Overridden.
            countOverride = Count;
        }

        public static OpenBalanceViewModel[] GetOpenings(IEnumerable<PackingPunnet> events, IEnumerable<PackingPunnet> previousClosings,PunnetType[]punnetSet)
        {
            return punnetSet.Select(a =>
            {
                //each punnet
                var puns = events.Where(b => b.PunnetTypeId == a.PunnetTypeId && b.IsOpening()).OrderByDescending(c => c.IssuedAt).ToList();
                // Only the first closing for this punnet type is used. With none, the previous
                // close quantity and date are null.
                var prevClose = previousClosings.Where(c => c.PunnetTypeId == a.PunnetTypeId).FirstOrDefault();
                return new OpenBalanceViewModel(a, puns.ToArray(), prevClose?.Quantity,prevClose?.IssuedAt);

            }).ToArray();
        }
    }
}
