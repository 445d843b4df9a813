/*
 * Pairs a punnet type with a packed count; both values are fixed at construction.
 */
using Yummy.List;

namespace Yummy.Performance;

public class PackedTrayCount
{
	public PackedTrayCount(PunnetType punnetType, int numberPacked)
	{
		Punnet = punnetType;
		NumberPacked = numberPacked;
	}

	public PunnetType Punnet { get; private set; }
	public int NumberPacked { get; private set; }
}
