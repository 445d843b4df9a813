/*
 * Holds one unit's picked quantities split by pay basis, along with its rate and rubbish weight.
 * Each quantity is summed from PayVariants by PayById, with 0 counted as kilos, 1 as outers and 2
 * as inners. Pay uses the quantity of the first variant whose basis matches PayBy. Changing the
 * basis through SetPayBy or TogglePayBy rescales Rate so the unit's cost stays the same, apart
 * from rounding.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using Yummy.Performance;

namespace Yummy.Picking
{
	public class PickSessionStatsUnit : ISessionStatsUnit
	{
		public PickSessionStatsUnit(
			int unitId,
			string unitName,
			PayVariantQuantity[] payVariants,
			string outerContainerName,
			string innerContainerName,
			int payBy,
			decimal? rate,
			decimal rubbishKgs
			)
		{
			UnitId = unitId;
			UnitName = unitName;
			PayVariants = payVariants;
			OuterContainerName = outerContainerName;
			InnerContainerName = innerContainerName;
			PayBy = payBy;
			Rate = rate;
			RubbishKgs = rubbishKgs;
		}

		public int UnitId { get; private set; }
		public string UnitName { get; private set; }
		public PayVariantQuantity[] PayVariants { get; private set; }
		public string OuterContainerName { get; private set; }
		public string InnerContainerName { get; private set; }
		public int PayBy { get; private set; }
		public decimal? Rate { get; private set; }
		public decimal RubbishKgs { get; private set; }

		[JsonIgnore] public decimal KgsPicked => PayVariants.Where(a => a.PayById == 0).Sum(a => a.Quantity);
		[JsonIgnore] public decimal OuterCount => PayVariants.Where(a => a.PayById == 1).Sum(a => a.Quantity);
		[JsonIgnore] public decimal InnerCount => PayVariants.Where(a => a.PayById == 2).Sum(a => a.Quantity);
		/// <summary>
		/// Zero when no variant matches PayBy, which also makes Cost zero.
		/// </summary>
		[JsonIgnore] public decimal PayableQty => PayVariants.FirstOrDefault(a => a.PayById == PayBy)?.Quantity ?? 0;
		[JsonIgnore] public string? PayableVariantName => PayVariants.FirstOrDefault(a => a.PayById == PayBy)?.Name;

		/// <summary>
		/// Multiplication binds before ??, so a missing rate gives a cost of 0 rather than null.
		/// </summary>
		[JsonIgnore] public decimal Cost =>
			PayableQty * Rate ?? 0;

		/// <summary>
		/// Needs both a named inner container and a positive inner count.
		/// </summary>
		[JsonIgnore] public bool HasInners =>
			!string.IsNullOrEmpty(InnerContainerName) && InnerCount > 0;


		public void TogglePayBy(int rounding)
		{
			var nextPayBy = PayBy;

			// Moves to the next variant's basis id and wraps back to the first variant's from the
			// last array slot; a PayBy matching no variant starts at the first variant, or at 0
			// when there are no variants.
			var index = Array.FindIndex(PayVariants, a => a.PayById == PayBy);
			if (index >= PayVariants.Length - 1)
				nextPayBy = PayVariants.Length > 0 ? PayVariants[0].PayById : 0;
			else
				nextPayBy = PayVariants[index + 1].PayById;

			// Going through SetPayBy keeps the cost unchanged across the toggle.
			SetPayBy(nextPayBy, rounding);
		}
		public void SetRate(decimal? rate)
		{
			Rate = rate;
		}

		public void SetPayBy(int payBy, int rounding)
		{
			// Captured before PayBy changes, because PayableQty reads the current basis.
			var originalCost = PayableQty * Rate;

			PayBy = payBy;

			// The new rate is the old cost divided by the new quantity, rounded to the given
			// decimal places with Math.Round's default banker's rounding: 500 kg at 0.40 is 200,
			// so switching to 80 outers gives 2.50. With no rate or a zero new quantity, the rate
			// is cleared to null.
			var rate = PayableQty == 0 || originalCost == null ? null : (decimal?)Math.Round(originalCost.Value / PayableQty, rounding);
			Rate = rate;
		}
	}
}
