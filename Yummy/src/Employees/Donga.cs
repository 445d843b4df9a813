/*
 * Holds one rentable accommodation unit: its ID, label, capacity, weekly per-occupant rent,
 * default bond, notes and current dweller count, with change notification on each property and
 * protobuf serialization of its fields.
 */
using ProtoBuf;
using Yummy.Types;

namespace Yummy.Employees
{
    /// <summary>
    /// AllFields serializes the private backing fields, so renaming, retyping or removing a field
    /// can affect stored data. SkipConstructor means deserialized objects get their fields set
    /// directly, without the constructor or the property setters running.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
    public class Donga : BindableBase
    {
        private int dongaId;
        private string dongaNumber;
        private short maxOccupants;
        private decimal weeklyRentPerOccupant;
        private decimal defaultBond;
        private string notes;
        private int currentDwellers;

        /// <summary>Numeric ID</summary>
        public int DongaId
        {
            get => dongaId;
            private set { dongaId = value; OnPropertyChanged(); }
        }

        /// <summary>User‑facing number / label</summary>
        public string DongaNumber
        {
            get => dongaNumber;
            private set { dongaNumber = value; OnPropertyChanged(); }
        }

        /// <summary>Maximum people the unit can accommodate</summary>
        public short MaxOccupants
        {
            get => maxOccupants;
            private set { maxOccupants = value; OnPropertyChanged(); }
        }

        /// <summary>Weekly rent *per* occupant</summary>
        public decimal WeeklyRentPerOccupant
        {
            get => weeklyRentPerOccupant;
            private set { weeklyRentPerOccupant = value; OnPropertyChanged(); }
        }

        /// <summary>Default bond held when an occupant moves in</summary>
        public decimal DefaultBond
        {
            get => defaultBond;
            private set { defaultBond = value; OnPropertyChanged(); }
        }

        /// <summary>Optional notes / condition comments</summary>
        public string Notes
        {
            get => notes;
            // Unlike the identity, capacity and pricing properties, Notes has a public setter and
            // can be changed after construction.
            set { notes = value; OnPropertyChanged(); }
        }
        public int CurrentDwellers
        {
            get => currentDwellers;
            // The value is stored exactly as given; nothing here compares it with MaxOccupants or
            // rejects negative numbers.
            set { currentDwellers = value; OnPropertyChanged(); }
        }
        public Donga(int dongaId, string dongaNumber, short maxOccupants,
                     decimal weeklyRentPerOccupant, decimal defaultBond,
                     string notes, int currentDwellers)
        {
            // Assigning through the properties rather than the fields makes each setter call
            // OnPropertyChanged during construction. No argument is validated.
            DongaId                = dongaId;
            DongaNumber            = dongaNumber;
            MaxOccupants           = maxOccupants;
            WeeklyRentPerOccupant  = weeklyRentPerOccupant;
            DefaultBond            = defaultBond;
            Notes                  = notes;
            CurrentDwellers        = currentDwellers;
        }
    }
}
