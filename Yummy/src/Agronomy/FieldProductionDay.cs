/*
 * Holds one field's harvest weights for a single day, and PackableWeight is worked out on each
 * read.
 */
namespace Yummy.Agronomy {
	/// <summary>
	/// Production weights of a field on a given day.
	/// </summary>
	public class FieldProductionDay {
		private FieldProductionDay() { }
		public FieldProductionDay(int day, int fieldNumber, double weight, double? rubbishWeight) {
			Day = day;
			FieldNumber = fieldNumber;
			Weight = weight;
			// A missing rubbish weight is stored as 0, so PackableWeight then equals the full
			// Weight.
			RubbishWeight = rubbishWeight ?? 0;
		}

		public int Day { get; private set; }
		public int FieldNumber { get; private set; }
		public double Weight { get; private set; }
		public double RubbishWeight { get; private set; }
		public double PackableWeight => Weight - RubbishWeight;
	}

}
