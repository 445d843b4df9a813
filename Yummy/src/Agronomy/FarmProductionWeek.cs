/*
 * Holds one farm's harvest weights for a week, and PackableWeight is worked out on each read as
 * Weight minus RubbishWeight, so 120 and 20 give 100.
 */
using Yummy.Types;

namespace Yummy.Agronomy {

	public class FarmProductionWeek {

		public FarmProductionWeek(YummyWeek week, int farmNumber, string farmName, double weight, double rubbishWeight) {
			Week = week;
			FarmNumber = farmNumber;
			FarmName = farmName;
			Weight = weight;
			RubbishWeight = rubbishWeight;
		}

		public YummyWeek Week { get; private set; }
		public int FarmNumber { get; private set; }
		public string FarmName { get; private set; }
		public double Weight { get; private set; }
		public double RubbishWeight { get; private set; }
		public double PackableWeight => Weight - RubbishWeight;
	}
}
