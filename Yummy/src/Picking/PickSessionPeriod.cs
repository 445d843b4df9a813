/*
 * Holds a list of pick sessions and sums their per-session totals on each read; weights are in
 * kilos, so tonnes divide by 1000.
 */
using Newtonsoft.Json;
using ProtoBuf;
using System.Collections.Generic;
using System.Linq;
using Yummy.Performance;

namespace Yummy.Picking;

public class PickSessionPeriod : List<PickSession>
{
	public PickSessionPeriod()
	{
	}

	public PickSessionPeriod(IEnumerable<PickSession> dailyPickings)
		: base(dailyPickings)
	{

	}

	public decimal TotalKilos => this.Sum(a => a.KgsPicked);
	public decimal TotalOuters => this.Sum(a => a.OuterCount);
	public decimal TotalInners => this.Sum(a => a.InnerCount);
	public decimal TotalTonnes => TotalKilos / 1000;

	/// <summary>
	/// Nullable Sum skips nulls and gives 0 for an empty period.
	/// </summary>
	public decimal? TotalCost => this.Sum(a => a.Cost);

	public decimal? AveragePayPerKg
	{
		get
		{
			var kgs = TotalKilos;
			return kgs == 0 ? null : TotalCost / kgs;
		}
	}

	/// <summary>
	/// The int cast truncates, so 250 of cost over 100 outers gives 2; null when there are no
	/// outers.
	/// </summary>
	public int? AveragePayPerOuter
	{
		get
		{
			var outers = TotalOuters;
			return outers == 0 ? null : (int?)(TotalCost / outers);
		}
	}
}
