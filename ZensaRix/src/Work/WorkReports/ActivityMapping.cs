/*
 * Holds two ReportFieldMapping entries keyed by the same activity id. DescriptionMapping pairs the
 * description with descriptionMapping, and JobMapping pairs an empty field with jobMapping. Only
 * each entry's Mapping text can change after construction.
 */
using Prism.Mvvm;

namespace ZensaRix.Work.WorkReports
{
    public class ActivityMapping : BindableBase
    {
        public ActivityMapping(int activityId, string description, string descriptionMapping, string jobMapping)
        {
            this.ActivityId = activityId;
            this.DescriptionMapping = new ReportFieldMapping<int>(activityId, description, descriptionMapping);
            this.JobMapping = new ReportFieldMapping<int>(activityId, "", jobMapping);
        }

        public int ActivityId { get; private set; }
        public ReportFieldMapping<int> DescriptionMapping { get; private set; }
        public ReportFieldMapping<int> JobMapping { get; private set; }
    }
}
