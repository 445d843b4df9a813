/*
 * Holds one field's harvest weights for a week, and PackableWeight is worked out on each read as
 * Weight minus RubbishWeight, so 50 and 5 give 45.
 */
using Yummy.Types;

namespace Yummy.Agronomy {

	public class FieldProductionWeek {

		public FieldProductionWeek(YummyWeek week, int fieldNumber, double weight, double rubbishWeight) {
			Week = week;
			FieldNumber = fieldNumber;
			Weight = weight;
			RubbishWeight = rubbishWeight;
		}

		public YummyWeek Week { get; private set; }
		public int FieldNumber { get; private set; }
		public double Weight { get; private set; }
		public double RubbishWeight { get; private set; }
		public double PackableWeight => Weight-RubbishWeight;
	}
}
