/*
 * Groups cage scans into per-cage orbit records. Scans are fed in time order into one state
 * machine per cage number. When a machine rejects a scan, its orbit so far is emitted and a new
 * machine for that cage starts with the scan. Machines still open when the scans run out are
 * turned into orbits at the end.
 */
using Yummy;

namespace Yummy.Picking;

public record CageOrbit(int CageNumber,
					   string? CageTypeName,
                       string? ContainerName,
                       string? TrayContainerName,
                       int? FillCount,
                       int FillCapacity,
                       string? DivisionCode,
                       string? DivisionName,
                       decimal? CageWeight,
                       decimal? FruitWeight,
                       decimal EmptyTrayWeight,
                       decimal? GrossWeight,
                       decimal? NetWeight,
                       DateTimeOffset? FillTimeStart,
                       DateTimeOffset? FillTimeEnd,
                       string? FillLocation,
                       string? FillStation,
                       DateTimeOffset? LoadedTime,
                       DateTimeOffset? WeighedTime,
                       string? WeighLocation,
                       string? WeighStation,
                       DateTimeOffset? StoredTime,
                       DateTimeOffset? PackTime,
                       IEnumerable<ICageScan> Scans)
{
	/// <summary>
	/// Counted again on every read by enumerating Scans.
	/// </summary>
	public int ScanCount => Scans.Count();
	/// <summary>
	/// Uses the weigh location only when the fill location is null.
	/// </summary>
	public string? BestLocation => FillLocation ?? WeighLocation;

	public static IEnumerable<CageOrbit> FromScans(IEnumerable<ICageScan> scans,
	                                               IEnumerable<CageType> cageTypes)
	{
		var orbits = new List<CageOrbit>();
		var stateMachines = new Dictionary<int, CageEventStateMachine>();

		// Each machine must see events in time order; OrderBy is stable, so scans with equal
		// timestamps keep their input order.
		foreach (var scan in scans.OrderBy(a => a.ScannedAt))
		{
			if (!stateMachines.TryGetValue(scan.CageNumber, out var stateMachine))
			{
                stateMachine = new CageEventStateMachine(scan.CageNumber, cageTypes);
				stateMachines[scan.CageNumber] = stateMachine;
			}

			// An event that can't follow the current state arrived out of the normal
			// workflow. Emit the orbit we have and start a fresh state machine rather
			// than discarding the scan.
			if (!stateMachine.AddEvent(scan))
			{
				// Emitting before replacing the dictionary entry keeps the events already gathered
				// for this cage.
				orbits.Add(stateMachine.BlastOff());
				stateMachine = new CageEventStateMachine(scan.CageNumber, cageTypes);
				stateMachines[scan.CageNumber] = stateMachine;
				stateMachine.AddEvent(scan);
			}
		}

		// Convert remaining state machines to orbits
		foreach (var kvp in stateMachines)
		{
			orbits.Add(kvp.Value.BlastOff());
		}

		return orbits;
	}
}
