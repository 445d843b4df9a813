/*
 * Holds one warning type as a setup row. Only the description can be edited; the id and system
 * code are fixed at construction.
 */
using Yummy.List;

namespace ZensaRix.Setup
{
    /// <summary>One warning type row of the warnings setup page; its description is edited, its system code only shown.</summary>
    public class WarningTypeEditVM : SetupEditVMBase<WarningType>
    {
        private string description;

        public WarningTypeEditVM(WarningType warningType, bool isBlank) : base(canDelete: true, isBlank)
        {
            Id = warningType.Id;
            SystemCode = warningType.SystemCode;
            Description = warningType.Description;
        }

        public override string EntityTitle => Description;
        public override int EntityIdDisplay => Id;

        public int Id { get; }
        public string SystemCode { get; }
        public string Description
        {
            get => description;
            // EntityTitle reads Description, so it is notified as well, and saving is re-checked
            // on every change.
            set { SetProperty(ref description, value); OnPropertyChanged(nameof(EntityTitle)); SaveCommand.RaiseCanExecuteChanged(); }
        }

        /// <summary>
        /// Rejects blank text and the "Fill me" placeholder that the warnings page gives a newly
        /// added row.
        /// </summary>
        protected override bool CanSaveChanges() =>
            base.CanSaveChanges() && !string.IsNullOrWhiteSpace(Description) && Description != "Fill me";

        public override WarningType ToInstance() => new(Id, Description, SystemCode);

        /// <summary>
        /// Restores only Description, because Id and SystemCode cannot be changed.
        /// </summary>
        public override void RecoverFromBackup() => Description = _backupToRecoverFrom.Description;
    }
}
