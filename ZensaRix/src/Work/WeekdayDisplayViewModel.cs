/*
 * Holds one day and whether it is ticked, and pushes each new tick value to subscribers of
 * SelectionChanged.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Yummy.Types;

namespace ZensaRix.Work
{
    /// <summary>A day of the week that can be ticked; each tick or untick is reported.</summary>
    public class WeekdayDisplayViewModel : BindableBase
    {
        private readonly Subject<bool> selectionChanged = new();
        private bool selected;

        public WeekdayDisplayViewModel(DateTime day, bool selected)
        {
            Day = day;
            // Sets the field rather than Selected, so the starting value raises no property change
            // and is not pushed to SelectionChanged.
            this.selected = selected;
        }

        public DateTime Day { get; }

        public bool Selected
        {
            get => selected;
            // Every assignment, even of the same value, raises the property change first and then
            // pushes the value.
            set { selected = value; OnPropertyChanged(nameof(Selected)); selectionChanged.OnNext(value); }
        }

        public IObservable<bool> SelectionChanged => selectionChanged.AsObservable();
    }
}
