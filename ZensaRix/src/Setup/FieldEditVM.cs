/*
 * Wraps one Field as bindable properties for a setup row and builds a new Field from them on save.
 * The cultivar, grower and location lists are held only for the form's pickers; the Field itself
 * stores just the chosen ids. The year is loaded into its backing field and exposed read-only, so
 * only Load can change it, as on RecoverFromBackup.
 */
using System;
using System.Collections.Generic;
using Yummy.Agronomy;
using Yummy.List;

namespace ZensaRix.Setup
{
    /// <summary>
    /// One field row of the fields setup page, for one year. The cultivar, grower and location are
    /// picked from their lists; only their ids are stored. The number is set only on a new field.
    /// </summary>
    public class FieldEditVM : SetupEditVMBase<Field>
    {
        private int fieldNumber, fieldYear;
        private string name;
        private Guid? cultivarId, growerId;
        private DateTime? plantedAt;
        private int? numPlants, location;

        public FieldEditVM(Field field, List<Cultivar> cultivars, List<RunnerGrower> growers, List<Location> locations, bool isBlank)
            : base(canDelete: true, isBlank)
        {
            Cultivars = cultivars;
            Growers = growers;
            Locations = locations;
            Load(field);
        }

        /// <summary>
        /// Field.GetDisplayName builds the title from both name and number, so both of their
        /// setters re-announce EntityTitle.
        /// </summary>
        public override string EntityTitle => Field.GetDisplayName(Name, FieldNumber);
        public override int EntityIdDisplay => FieldNumber;

        public List<Cultivar> Cultivars { get; }
        public List<RunnerGrower> Growers { get; }
        public List<Location> Locations { get; }
        public int FieldYear => fieldYear;
        public int FieldNumber
        {
            get => fieldNumber;
            // The save command is also re-queried here, because CanSaveChanges needs a positive
            // number.
            set { SetProperty(ref fieldNumber, value); OnPropertyChanged(nameof(EntityTitle)); SaveCommand.RaiseCanExecuteChanged(); }
        }
        public string Name { get => name; set { SetProperty(ref name, value); OnPropertyChanged(nameof(EntityTitle)); } }
        public Guid? CultivarId { get => cultivarId; set => SetProperty(ref cultivarId, value); }
        public DateTime? PlantedAt { get => plantedAt; set => SetProperty(ref plantedAt, value); }
        public int? NumPlants { get => numPlants; set => SetProperty(ref numPlants, value); }
        public Guid? GrowerId { get => growerId; set => SetProperty(ref growerId, value); }
        public int? Location { get => location; set => SetProperty(ref location, value); }

        /// <summary>
        /// For example, a field numbered 0 cannot be saved, while 1 or higher can.
        /// </summary>
        protected override bool CanSaveChanges() => base.CanSaveChanges() && FieldNumber > 0;

        /// <summary>
        /// Arguments follow the Field constructor's order: year, number, cultivar, planting date,
        /// plant count, grower, location, name.
        /// </summary>
        public override Field ToInstance() =>
            new(FieldYear, FieldNumber, CultivarId, PlantedAt, NumPlants, GrowerId, Location, Name);

        public override void RecoverFromBackup() => Load(_backupToRecoverFrom);

        private void Load(Field f)
        {
            // Written to the field rather than a property, because FieldYear has no setter and
            // raises no change notice.
            fieldYear = f.FieldYear;
            FieldNumber = f.FieldNumber;
            Name = f.Name;
            CultivarId = f.CultivarId;
            PlantedAt = f.PlantedAt;
            NumPlants = f.NumPlants;
            GrowerId = f.GrowerId;
            Location = f.Location;
        }
    }
}
