/*
 * Backs the edit form for one Location: the constructor copies the entity's fields into properties
 * that raise change notices, and each setter also notifies the values derived from it (title,
 * validation message, timezone) and re-checks the save command. ToInstance builds a new Location
 * from the current values. Timezone has no backing field and is looked up from the state list by
 * the selected state's short name. RecoverFromBackup reloads the fields from the base class's
 * backup copy and leaves the form read-only.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Yummy.List;

namespace ZensaRix.Setup
{
    public class LocationEditVM : SetupEditVMBase<Location>
    {
        /// <summary>
        /// isBlank marks an entity not yet saved, which makes both GetCanArchive and
        /// GetCanUnarchive return false; the form always opens editable.
        /// </summary>
        public LocationEditVM(
            Location loc, 
            bool isBlank           
        )
            :base(true, isBlank, true)
        {
            LocationId = loc.Id;
            LocationName = loc.LocationName;
            IsEditable = true;

            Archived = loc.IsArchived;

            // SelectedState holds a state's short name, not a State object, and Timezone and
            // ToInstance match it against ShortName.
            StatesList = new ObservableCollection<State>(State.GetAustralianStates());
            SelectedState = loc.State;
            Region = loc.Region;
            OrgCode = loc.OrgCode;
            CostCentreCode = loc.CostCentreCode;
        }

        /// <summary>
        /// The title is built from both the name and the org code, so the setters of both raise its
        /// change notice.
        /// </summary>
        public override string EntityTitle { get { return Location.GetDisplayName(LocationName, OrgCode); } }
        public override int EntityIdDisplay { get { return LocationId; } }

        private int locationId;
        public int LocationId
        {
            get { return locationId; }
            set
            {
                locationId = value;
                OnPropertyChanged(nameof(LocationId));
                // EntityIdDisplay just returns LocationId, so it must be notified here or bound
                // views keep the old id.
                OnPropertyChanged("EntityIdDisplay");
            }
        }


        private string locationName;
        public string LocationName
        {
            get { return locationName; }
            set
            {
                locationName = value;
                OnPropertyChanged(nameof(LocationName));
                // Message and CanSaveChanges both read the name, so both the message notice and
                // the save re-check follow each edit.
                OnPropertyChanged("EntityTitle");
                OnPropertyChanged("Message");
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public string Message
        {
            get
            {
                // For example, "   ", "Fill me" or a 51-character name returns the message, while
                // "Depot" returns null; CanSaveChanges rejects only a blank name.
                if (string.IsNullOrWhiteSpace(LocationName) ||
                    LocationName == "Fill me" ||
                    LocationName.Length < 1 ||
                    LocationName.Length > 50)
                {
                    return "Enter a valid locationName between 1 and 50 symbols";
                }
                return null;
            }
        }
    
        private string selectedState;
        public string SelectedState
        {
            get { return selectedState; }
            set
            {
                selectedState = value;
                OnPropertyChanged(nameof(SelectedState));
                // Timezone is derived from the selected state, so it is notified with it.
                OnPropertyChanged(nameof(Timezone));
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public string Timezone
        {
            get
            {
                // When SelectedState is null or matches no ShortName, FirstOrDefault returns null
                // and ?. yields a null timezone.
                return State.GetAustralianStates().FirstOrDefault(a => a.ShortName == SelectedState)?.Timezone;
            }
        }

        private string region;
        public string Region
        {
            get { return region; }
            set
            {
                region = value;
                OnPropertyChanged(nameof(Region));

                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        private string orgCode;
        public string OrgCode
        {
            get { return orgCode; }
            set
            {
                orgCode = value;
                // Raised first because the title is built from the org code.
                OnPropertyChanged(nameof(EntityTitle));
                OnPropertyChanged(nameof(OrgCode));
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        private string costCentreCode;
        public string CostCentreCode
        {
            get { return costCentreCode; }
            set
            {
                costCentreCode = value;
                OnPropertyChanged(nameof(CostCentreCode));

                SaveCommand.RaiseCanExecuteChanged();
            }
        }


        private bool editable;
        public override bool IsEditable
        {
            get { return editable; }
            protected set
            {
                editable = value;
                OnPropertyChanged(nameof(IsEditable));
            }
        }

        public ObservableCollection<State> StatesList { get; private set; }

        /// <summary>
        /// Saving needs the base class's conditions plus a non-blank name.
        /// </summary>
        protected override bool CanSaveChanges()
        {
            return base.CanSaveChanges() &&
                   !string.IsNullOrWhiteSpace(LocationName);
        }

        /// <summary>
        /// Archive and unarchive are mutually exclusive on Archived, and both need a saved,
        /// archivable entity.
        /// </summary>
        protected override bool GetCanArchive()
        {
            return !IsBlank && IsArchivable && !this.Archived;
        }

        protected override bool GetCanUnarchive()
        {
            return !IsBlank && IsArchivable && this.Archived;
        }

        public override Location ToInstance()
        {

            // The timezone is looked up the same way as the Timezone property, so it is null when
            // the state has no match.
            return new Location(
                LocationId,
                LocationName,
                State.GetAustralianStates().FirstOrDefault(a => a.ShortName == SelectedState)
                    ?.Timezone,
                Region,
                SelectedState,
                OrgCode,
                CostCentreCode,
                Archived
            );
        }

        public override void RecoverFromBackup()
        {
            // Going through the setters re-raises every dependent notice and re-checks the save
            // command, as an edit would.
            Location backupInstance = GetBackup();

            Archived = backupInstance.IsArchived;
            LocationName = backupInstance.LocationName;
            SelectedState = backupInstance.State;
            Region = backupInstance.Region;
            OrgCode = backupInstance.OrgCode;
            CostCentreCode = backupInstance.CostCentreCode;

            IsEditable = false;

            //notify everyone again
            OnPropertyChanged(nameof(RecoverFromBackup));
        }
    }
}
