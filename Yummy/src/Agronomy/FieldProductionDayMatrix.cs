using System.Linq;

namespace Yummy.Agronomy {

	/// <summary>
	/// Production data for a given day, such as packable weight in Kg, plants, rubbish etc... Along with an array of fields, so as to separate them out
	/// </summary>
	public class FieldProductionDayMatrix {
		
		public FieldProductionDayMatrix(int day, Field[]fieldArray, double[] packableArray, double[] rubbishArray) {
			Day = day;
			Fields = fieldArray;
			PackableArray = packableArray;
			RubbishArray = rubbishArray;
		}

		public int Day { get; private set; }
		public Field[] Fields { get; private set; }
		public double[] PackableArray { get; private set; }
		public double[] RubbishArray { get; private set; }
		/// <summary>
		/// Fields and weights are paired by index. A field with no plant count divides by
		/// int.MaxValue, which gives about zero instead of infinity.
		/// </summary>
		public double[] GetPackableGramsPerPlantArray() => Fields.Zip(PackableArray, (a, b) => 1000.0 * b / (a.NumPlants ?? int.MaxValue)).ToArray();
		public double[] GetRubbishGramsPerPlantArray() => Fields.Zip(RubbishArray, (a, b) => 1000.0 * b / (a.NumPlants ?? int.MaxValue)).ToArray();
		public double TotalPackable => PackableArray.Sum();
		public double TotalRubbish => RubbishArray.Sum();
		public int TotalPlants => Fields.Sum(a=> a.NumPlants ?? 0);
		/// <summary>
		/// Weights are in kg, so ×1000 gives grams. For example, 50 kg over 2000 plants gives 25 g
		/// per plant.
		/// </summary>
		public double PackableGramsPerPlant=> 1000.0*TotalPackable/TotalPlants;
		public double RubbishGramsPerPlant => 1000.0 * TotalRubbish / TotalPlants;

	}
}
