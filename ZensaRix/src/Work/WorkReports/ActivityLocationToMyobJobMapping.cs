/*
 * A bindable pairing of an activity and an optional location with an editable MyobJob string.
 * Activity and Location are fixed by the constructor, and setting MyobJob raises a change
 * notification.
 */
using Yummy.List;
using Yummy.Types;
using Yummy.Work;

namespace ZensaRix.Work.WorkReports
{
    public class ActivityLocationToMyobJobMapping : BindableBase
    {
        public ActivityLocationToMyobJobMapping(TimesheetActivity activity, Location? location, string myobJob)
        {
            Activity = activity;
            Location = location;
            
            MyobJob = myobJob;
        }

        public TimesheetActivity Activity { get; }
        public Location? Location { get; }

        string myobJob;
        public string MyobJob
        {
            get => myobJob;
            set
            {
                myobJob = value;
                OnPropertyChanged(nameof(MyobJob));
            }
        }
    }
}
