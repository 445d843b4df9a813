using Yummy.Agronomy;
using Yummy.List;
using Yummy.Types;

namespace ZensaRix.Season.ViewModel
{
    /// <summary>
    /// One field of a season with its site and cultivar, and the kilograms picked from it.
    /// </summary>
    public class FieldEditViewModel : BindableBase
    {
        public FieldEditViewModel(Field field, Location location, Cultivar cultivar, double pickedKgs, double rubbishKgs)
        {
            Field = field;
            Location = location;
            Cultivar = cultivar;
            PickedKgs = pickedKgs;
            RubbishKgs = rubbishKgs;
        }

        public Field Field { get; }
        public Location Location { get; }
        public Cultivar Cultivar { get; }
        public string DisplayName => Field.DisplayName;
        public double PickedKgs { get; }
        public double RubbishKgs { get; }
        public double? KgsPerPlant => Field.NumPlants > 0 ? PickedKgs / Field.NumPlants.Value : null;
    }
}
