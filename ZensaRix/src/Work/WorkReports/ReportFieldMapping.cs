/*
 * A generic key, field and mapping triple built with a primary constructor. Key and Field are
 * fixed at construction, while Mapping can be edited and raises a change notification.
 */
using Yummy.Types;

namespace ZensaRix.Work.WorkReports
{
    public class ReportFieldMapping<PK>(PK key, string? field, string mapping) : BindableBase, IFieldMapping
    {
        public PK Key { get; private set; } = key;
        public string? Field { get; private set; } = field;
        public string Mapping
        {
            get => mapping;
            set
            {
                mapping = value;
                OnPropertyChanged(nameof(Mapping));
            }
        }

        /// <summary>
        /// Initialised from the primary constructor parameter of the same name. Inside the Mapping
        /// accessors the name refers to this field, so the setter's changes are what the getter
        /// returns.
        /// </summary>
        string mapping = mapping;
    }
}
