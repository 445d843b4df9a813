/*
 * A view model for editing one timesheet activity. The constructor copies the activity's values
 * into bindable properties, matches its division code against the supplied division list and loads
 * the selectable system codes. Every setter raises change notifications, and the Description
 * setter also re-checks SaveCommand, because saving needs a description that is non-empty and not
 * the placeholder text. ToInstance builds a new TimesheetActivity from the backing fields, and
 * RecoverFromBackup puts the base class backup values back through the setters. IsEditable allows
 * edits when the activity has no system code or the user is a super user.
 */
using Prism.Commands;
using System.Collections.ObjectModel;
using Yummy.List;
using ZensaRix.Setup;
using Yummy.Types;
using Yummy.Work;

namespace ZensaRix.Work
{
    public class ActivityEditViewModel : SetupEditVMBase<TimesheetActivity>
    {
        /// <summary>
        /// Set once, at the end of the constructor, and read by IsEditable together with
        /// SystemCode.
        /// </summary>
        public bool IsSuperUser { get; private set; }

        /// <summary>
        /// The Id setter also raises a notification for this property, so the displayed id follows
        /// Id.
        /// </summary>
        public override int EntityIdDisplay => Id;
        public override string? EntityTitle => Description;

        private int id;
        private int order;
        private string? description;
        private bool isPiecemeal;
        private Division? division;
        private string? glCode;
        private string? category;
        private bool archived;
        private string? systemCode;
        private bool isTeam;

        /// <summary>
        /// Deleting is always allowed here (canDelete: true), and isBlank goes straight to the base
        /// class. The division is stored as an object from the supplied list, not as a code.
        /// </summary>
        public ActivityEditViewModel(TimesheetActivity activity, List<Division> divisions, bool isSuperUser, bool isBlank)
            : base(canDelete: true, isBlank)
        {
            Id = activity.Id;
            Order = activity.Order;
            Description = activity.Description;
            Category = activity.Category;
            IsPiecemeal = activity.IsPiecemeal;

            Divisions = new ObservableCollection<Division>(divisions);
            // SingleOrDefault gives null when no division in the list has the activity's code, and
            // throws when more than one does.
            Division = Divisions.SingleOrDefault(a => a.DivisionCode == activity.DivisionCode);

            SystemCodes = new ObservableCollection<string>(ActivitySystemCodes.GetAll());

            GLCode = activity.GLCode;
            Archived = activity.Archived;
            SystemCode = activity.SystemCode;
            IsTeam = activity.IsTeam;

            IsSuperUser = isSuperUser;
        }

        public ObservableCollection<Division> Divisions { get; private set; }

        public ObservableCollection<string> SystemCodes { get; private set; }

        public int Id
        {
            get => id;
            private set
            {
                id = value;
                OnPropertyChanged(nameof(Id));
                OnPropertyChanged(nameof(EntityIdDisplay));
            }
        }

        public int Order
        {
            get => order;
            set
            {
                order = value;
                OnPropertyChanged(nameof(Order));
            }
        }

        public string? Description
        {
            get => description;
            set
            {
                description = value;
                // The field is assigned before the re-check, so CanSaveChanges sees the new
                // description when the command asks again.
                SaveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(EntityTitle));
            }
        }

        public bool IsPiecemeal
        {
            get => isPiecemeal;
            set
            {
                isPiecemeal = value;
                OnPropertyChanged(nameof(IsPiecemeal));
            }
        }

        public Division? Division
        {
            get => division;
            set
            {
                division = value;
                OnPropertyChanged(nameof(Division));
            }
        }

        public string? GLCode
        {
            get => glCode;
            set
            {
                glCode = value;
                OnPropertyChanged(nameof(GLCode));
            }
        }

        public string? Category
        {
            get => category;
            set
            {
                category = value;
                OnPropertyChanged(nameof(Category));
            }
        }

        public bool Archived
        {
            get => archived;
            set
            {
                archived = value;
                OnPropertyChanged(nameof(Archived));
            }
        }

        public string? SystemCode
        {
            get => systemCode;
            set
            {
                systemCode = value;
                OnPropertyChanged(nameof(SystemCode));
            }
        }

        public bool IsTeam
        {
            get => isTeam;
            set
            {
                isTeam = value;
                OnPropertyChanged(nameof(IsTeam));
            }
        }

        /// <summary>
        /// For example, SystemCode "X" with IsSuperUser false gives false, while a null or empty
        /// SystemCode gives true for any user.
        /// </summary>
        public override bool IsEditable
        {
            get => string.IsNullOrEmpty(SystemCode) || IsSuperUser;
        }

        /// <summary>
        /// Saving is blocked by a null or empty description or by the exact, case-sensitive text
        /// "Fill me". The base class check must also pass.
        /// </summary>
        protected override bool CanSaveChanges()
        {
            return !string.IsNullOrEmpty(Description)
            && Description != "Fill me"
            && base.CanSaveChanges();
        }

        /// <summary>
        /// Built from the backing fields, so the values are not re-validated. The null-forgiving
        /// operator on description performs no check, the division is reduced to its code (null
        /// when none is selected), and the last argument is always null.
        /// </summary>
        public override TimesheetActivity ToInstance()
        {
            return new TimesheetActivity(
            id,
            systemCode,
            description!,
            order,
            division?.DivisionCode,
            glCode,
            isPiecemeal,
            archived,
            category,
            isTeam,
            null
            );
        }

        /// <summary>
        /// _backupToRecoverFrom must be set, or the first line throws. Id is not restored. The
        /// division is found again by code in Divisions, and going through the setters raises
        /// notifications and re-checks SaveCommand.
        /// </summary>
        public override void RecoverFromBackup()
        {
            Order = _backupToRecoverFrom!.Order;
            SystemCode = _backupToRecoverFrom.SystemCode;
            Description = _backupToRecoverFrom.Description;
            IsPiecemeal = _backupToRecoverFrom.IsPiecemeal;
            Category = _backupToRecoverFrom.Category;
            GLCode = _backupToRecoverFrom.GLCode;
            Division = Divisions.SingleOrDefault(a => a.DivisionCode == _backupToRecoverFrom.DivisionCode);
            Archived = _backupToRecoverFrom.Archived;
            IsTeam = _backupToRecoverFrom.IsTeam;
        }
    }
}
