/*
 * Tracks one punnet type's count from its packing events, lets a user override that count and
 * reports overrides as an observable stream. The event that decides the count is kept at index 0.
 * The static builders order events so that the earliest event (openings) or the latest (issues,
 * closings) comes first, and Apply pushes new events onto the front. Every recount also resets the
 * override to the computed count.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Packing.PunnetIssue
{
    public class PunnetCountViewModel : BindableBase
    {
        private int _count;
        private int countOverride;
        /// <summary>
        /// Emits this view model each time Override is set to a different value. Recounts change
        /// the override without emitting.
        /// </summary>
        private Subject<PunnetCountViewModel> overrideSubject = new();

        public PunnetCountViewModel(PunnetType pun, PackingPunnet[] events)
        {
            PunnetTypeId = pun.PunnetTypeId;
            PunnetDescription = pun.PayslipDesc;
            this.events = new ObservableCollection<PackingPunnet>(events);
            readCount();
        }

        public int PunnetTypeId { get; private set; }

        public string PunnetDescription { get; private set; }
        public int Count { get => _count; private set { SetProperty(ref _count, value, nameof(Count)); } }
        public int Override { get => countOverride; set { setOverride(value); } }
        private ObservableCollection<PackingPunnet> events;

        public ObservableCollection<PackingPunnet> Events => events;

        public IObservable<PunnetCountViewModel> Overridden => overrideSubject.AsObservable();

        private void setOverride(int newCount)
        {
            if (newCount == countOverride)
                return;
            countOverride = newCount;
            overrideSubject.OnNext(this);
        }

        /// <summary>
        /// The new event becomes the head, so it decides how the count is recomputed.
        /// </summary>
        public void Apply(PackingPunnet e)
        {
            events.Insert(0, e);
            readCount();
        }

        /// <summary>
        /// If the head is an opening or closing, the count is that event's quantity. If the head is
        /// an issue, the count is the sum of all issue quantities in the collection: issues of 10
        /// and 5 after an opening of 20 give 15. A head of any other kind leaves Count as it was.
        /// </summary>
        private void readCount()
        {
            if (events.Count == 0)
            {
                Count = 0;
            }
            else if (events[0].IsOpening())
                Count = events[0].Quantity;
            else if (events[0].IsIssue())
            {
                var issues = events.Where(a => a.IsIssue());
                Count = issues.Sum(a => a.Quantity);
            }
            else if (events[0].IsClosing())
                Count = events[0].Quantity;
            // Override is written through its field, so a user's override is replaced but
            // Overridden does not fire. Only the property change is raised.
            countOverride = Count;
            RaisePropertyChanged(nameof(Override));

        }

        /// <summary>
        /// Each view model gets at most the earliest event for its type, whatever kind that event
        /// is.
        /// </summary>
        public static PunnetCountViewModel[] GetOpenings(IEnumerable<PackingPunnet> events, PunnetType[] punnetSet)
        {
            var opens = punnetSet.Select(a =>
            {
                var one = events.Where(b => b.PunnetTypeId == a.PunnetTypeId)
                    .OrderBy(c => c.IssuedAt).Take(1).ToList();
                return new PunnetCountViewModel(a, one.ToArray());
            });
            return opens.ToArray();
        }

        /// <summary>
        /// Events are sorted newest first, so the latest event decides which rule readCount uses.
        /// </summary>
        public static PunnetCountViewModel[] GetIssues(IEnumerable<PackingPunnet> events, PunnetType[] punnetSet)
        {
            var issues = punnetSet.Select(a =>
            {
                var all = events.Where(b => b.PunnetTypeId == a.PunnetTypeId)
                    .OrderByDescending(c => c.IssuedAt);
                return new PunnetCountViewModel(a, all.ToArray());
            });
            return issues.ToArray();
        }

        /// <summary>
        /// Each view model gets only the latest event for its type.
        /// </summary>
        public static PunnetCountViewModel[] GetClosings(IEnumerable<PackingPunnet> events, PunnetType[] punnetSet)
        {
            var closes = punnetSet.Select(a =>
            {
                var one = events.Where(b => b.PunnetTypeId == a.PunnetTypeId)
                    .OrderByDescending(c => c.IssuedAt).Take(1);
                return new PunnetCountViewModel(a, one.ToArray());
            });
            return closes.ToArray();
        }

        public static PunnetCountViewModel[] GetEmptyCounts(PunnetType[] punnetSet)
        {
            var voids = punnetSet.Select(a =>
            {
                return new PunnetCountViewModel(a, Array.Empty<PackingPunnet>());
            });
            return voids.ToArray();
        }
    }
}
