using System;
using System.Collections.Generic;
using System.Linq;
using protobuf = ProtoBuf;
using Newtonsoft.Json;
using Yummy.Agronomy;
using Yummy.List;

namespace Yummy.Agronomy
{
    /// <summary>
    /// Represents the production from a cultivar on a single day over all the fields
    /// it was grown in
    /// </summary>
    public class PickedCultivar
    {
        /// <summary>
        /// The score stays 0 until SetProductionScore is called.
        /// </summary>
        double score;

        public PickedCultivar(Cultivar cultivar, int plants, double pickedWeight, double rubbishWeight)
        {
            this.Cultivar = cultivar;
            this.Plants = plants;
            this.PickedWeight = pickedWeight;
            this.RubbishWeight = rubbishWeight;
            this.score = 0;
        }

        /// <summary>
        /// The cultivar
        /// </summary>
        public Cultivar Cultivar { get; private set; }

        /// <summary>
        /// The number of plants of the cultivar over all its fields
        /// </summary>
        public int Plants { get; private set; }

        /// <summary>
        /// The total weight of the picked fruit
        /// </summary>
        public double PickedWeight { get; private set; }

        /// <summary>
        /// The total weight of the non-packable (rubbish) fruit
        /// </summary>
        public double RubbishWeight { get; private set; }

        /// <summary>
        /// Takes the picked weight of the cultivar and divides it by the total
        /// number of plants the cultivar has been planted in.
        /// </summary>
        public double GramsPerPlant
        {
            get
            {
                // Weight is scaled by 1000 before dividing; for example, 12 picked over 400 plants
                // gives 30. With Plants at 0, IEEE division yields infinity, or NaN when
                // PickedWeight is also 0.
                var ret = (this.PickedWeight * 1000) / (double)this.Plants;
                return ret;
            }
        }

        /// <summary>
        /// Shows the rubbish weight as a ratio of the total picked weight
        /// </summary>
        public double RubbishRatio
        {
            get
            {
                // With PickedWeight at 0 this is infinity, or NaN when RubbishWeight is also 0;
                // for example, 3 over 12 gives 0.25.
                var ret = this.RubbishWeight / this.PickedWeight;
                return ret;
            }
        }

        /// <summary>
        /// Whether the cultivar was picked
        /// </summary>
        public bool WasPicked 
        {
            get { return this.PickedWeight > 0.0; }
        }
        /// <summary>
        /// Indicator for whether the cultivar was picked
        /// </summary>
        public double WasPickedIndicator
        {
            // This is 1 or 0 so it can be summed or averaged to count picked entries.
            get { return this.PickedWeight > 0.0 ? 1 : 0; }
        }

        /// <summary>
        /// Converts the production per field into production per cultivar
        /// </summary>
        public static IEnumerable<PickedCultivar> FromProduction (IEnumerable<PickedFieldsDay> prod, 
            IEnumerable<Cultivar> cultivars, IEnumerable<Field> fields)
        {
            // These are the distinct cultivar ids across all days and fields. Ids with no matching
            // cultivar are dropped, so their weight appears in no result.
            var cgs = prod.SelectMany(p => p.PickFields.Select(pf => pf.Field.CultivarId)).Distinct()
                .Select(cg => cultivars.FirstOrDefault(c => c.CultivarGuid == cg))
                .Where(a=>a != null);

            var ret = new List<PickedCultivar>();

            foreach(var cult in cgs)
            {
                // Plants come from every supplied field of the cultivar, picked or not, and a
                // missing NumPlants counts as 0.
                var plants = fields.Where(f => f.CultivarId == cult.CultivarGuid)
                    .Sum(f => f.NumPlants.GetValueOrDefault());
                // This query is lazy and is enumerated once for each sum below.
                var fps = prod.SelectMany(p => p.PickFields).Where(a => a.Field.CultivarId == cult.CultivarGuid);
                var pickedWeight = fps.Sum(a=>a.PickedWeight);
                var rubbishWeight = fps.Sum(a=>a.RubbishWeight);
                ret.Add(new PickedCultivar(cult, plants, pickedWeight, rubbishWeight));
            }
            return ret;
        }

        /// <summary>
        /// The production score represents how the production from a cultivar 
        /// compares to the highest production from a cultivar on a given day.
        /// The highest production is calculated outside since it needs to know
        /// about more than one cultivar
        /// </summary>
        public double ProductionScore => this.score;
        /// <summary>
        /// The caller supplies the day's highest GramsPerPlant; for example, 30 against a maximum
        /// of 40 gives 0.75. A maximum of 0 gives infinity or NaN.
        /// </summary>
        public void SetProductionScore(double maxGramsPerPlant)
        {
            this.score = this.GramsPerPlant / maxGramsPerPlant;
        }
    }

    /// <summary>
    /// Represents the production from a single field on one day.
    /// These objects only contain the BASE production data, i.e. calculating the efficiency
    /// of the field and adjusting the number of plants is done outside and not included
    /// here
    /// </summary>
    public class PickedField
    {
        double score;

        public PickedField(Field field, double pickedWeight, double rubbishWeight)
        {
            this.Field = field;
            this.PickedWeight = pickedWeight;
            this.RubbishWeight = rubbishWeight;
            this.score = 0;
        }

        /// <summary>
        /// The field
        /// </summary>
        public Field Field { get; private set; }

        /// <summary>
        /// The total weight of the picked fruit
        /// </summary>
        public double PickedWeight { get; private set; }

        /// <summary>
        /// The total weight of the non-packable (rubbish) fruit
        /// </summary>
        public double RubbishWeight { get; private set; }

        /// <summary>
        /// Takes the picked weight of the field and divides it by the NumPlants property
        /// of the Field
        /// </summary>
        public double GramsPerPlant
        {
            get
            {
                // A missing NumPlants is treated as 100000 plants; for example, 5 picked gives
                // 5000 / 100000 = 0.05.
                var ret = (this.PickedWeight * 1000) / (double)this.Field.NumPlants.GetValueOrDefault(100000);
                return ret;
            }
        }

        /// <summary>
        /// Shows the rubbish weight as a ratio of the total picked weight
        /// </summary>
        public double RubbishRatio
        {
            get
            {
                // With PickedWeight at 0 this is infinity or NaN.
                var ret = this.RubbishWeight / this.PickedWeight;
                return ret;
            }
        }

        /// <summary>
        /// Whether the field was picked
        /// </summary>
        public bool WasPicked
        {
            get { return this.PickedWeight > 0.0; }
        }
        /// <summary>
        /// Indicator for whether the field was picked
        /// </summary>
        public double WasPickedIndicator
        {
            get { return this.PickedWeight > 0.0 ? 1 : 0; }
        }

        /// <summary>
        /// The production score represents how the production from a field 
        /// compares to a reference production passed in from outside
        /// </summary>
        public double ProductionScore => this.score;
        /// <summary>
        /// For example, 30 against a reference of 60 gives 0.5; a reference of 0 gives infinity or
        /// NaN.
        /// </summary>
        public void SetProductionScore(double maxGramsPerPlant)
        {
            this.score = this.GramsPerPlant / maxGramsPerPlant;
        }
    }

    /// <summary>
    /// Represents the production from each field on a specific day
    /// </summary>
    public class PickedFieldsDay
    {
        public PickedFieldsDay(DateTime workDate, PickedField[] pickFields)
        {
            this.WorkDate = workDate;
            this.PickFields = pickFields;
        }

        /// <summary>
        /// The day's work
        /// </summary>
        public DateTime WorkDate { get; private set; }
        /// <summary>
        /// The picked weight from each field
        /// </summary>
        public PickedField[] PickFields { get; private set; }

        public double PickedWeight => this.PickFields.Sum(a => a.PickedWeight);
        public double PickedTonnes => this.PickedWeight / 1000;
        public double RubbishWeight => this.PickFields.Sum(a => a.RubbishWeight);
        /// <summary>
        /// Here a missing NumPlants counts as 0, not the 100000 PickedField.GramsPerPlant uses.
        /// </summary>
        public int Plants => this.PickFields.Sum(a => a.Field.NumPlants.GetValueOrDefault(0));
        public double PackableWeight => this.PickedWeight - this.RubbishWeight;

        /// <summary>
        /// When Plants sums to 0, these per-plant values are infinity or NaN.
        /// </summary>
        public double PickedGramsPerPlant => (this.PickedWeight * 1000) / this.Plants;
        public double RubbishGramsPerPlant => (this.RubbishWeight * 1000) / this.Plants;
        /// <summary>
        /// This equals PackableWeight * 1000 / Plants; for example, 12 picked and 2 rubbish over
        /// 400 plants gives 30 - 5 = 25.
        /// </summary>
        public double PackableGramsPerPlant => this.PickedGramsPerPlant - this.RubbishGramsPerPlant;
    }
}
