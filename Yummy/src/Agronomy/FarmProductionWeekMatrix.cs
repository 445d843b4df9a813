using System;
using System.Linq;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Agronomy {


	/// <summary>
	/// Production data for a given week, such as packable weight in Kg, plants, rubbish etc... Along with an array of locations, so as to separate them out
	/// </summary>
	public class FarmProductionWeekMatrix {
		
		public FarmProductionWeekMatrix(YummyWeek week, Location[] locations, double[] packableArray, double[] rubbishArray, int[] plants) {

			// The four arrays are parallel, with index i describing location i, so their lengths
			// must match.
			if (locations.Length != packableArray.Length || locations.Length != rubbishArray.Length || locations.Length != plants.Length) {
				throw new ArgumentException("array lengths need to match");
			}

			Week = week;
			Locations = locations;
			PackableArray = packableArray;
			RubbishArray = rubbishArray;
			Plants = plants;
		}

		public YummyWeek Week { get; private set; }
		public Location[] Locations { get; private set; }
		public double[] PackableArray { get; private set; }
		public double[] RubbishArray { get; private set; }
		public int[] Plants { get; private set; }
		public double[] GetGramsPerPlantArray() => Plants.Zip(PackableArray, (a, b) => 1000.0 * b / (a)).ToArray();
		public double TotalPackable => PackableArray.Sum();
		public double TotalRubbish => RubbishArray.Sum();
		public int TotalPlants => Plants.Sum();
		/// <summary>
		/// Gross includes rubbish. For example, (90 + 10) kg over 4000 plants gives 25 g per plant.
		/// </summary>
		public double GrossGramsPerPlant=> 1000.0*(TotalPackable+TotalRubbish)/TotalPlants;
		public double RubbishPerPlant => 1000.0 * TotalRubbish / TotalPlants;

	}
}
