/*
 * Holds team picks in memory and answers two location questions by matching each pick's field
 * number and date to a block whose effective period covers it. MatchExpiryDates pairs the blocks
 * with expiry dates, and the second item is null for an open period. A pick counts for a block
 * when the block's effective date is on or before the pick and its expiry is null or after the
 * pick's date. The team id serves as the employee selector for the base filters.
 */
namespace GalviVan.DataStore;
using System.Collections.Generic;
using System.Linq;
using Yummy.Agronomy;
using Yummy.Picking;
using Yummy.Types;

public class TeamPickMemoryStore :  SeriousMemStore<TeamPick, Guid>, IClientPickingMemoryStore<TeamPick, Guid>
{
    public TeamPickMemoryStore(TimeSpan keepWindow) : base(a => a.TeamPickGuid, a => a.PickedAt, keepWindow, employeeSelector: a => a.TeamId) { }

    public IEnumerable<TeamPick> GetPickingDataByLocation(DateTime startDate, DateTime endDate, IEnumerable<int> locationIds, IEnumerable<Block> blocks)
    {
        var relevantBlocks = blocks.Where(a => locationIds.Contains(a.LocationId)).ToArray();
        var blocksExpiry = YummyEffectiveDateUtil.MatchExpiryDates(relevantBlocks, a=> a.EffectiveDate, a=> a.FieldNumber, a=> a.ExpiryDate);

        // Both bounds are truncated to midnight, so the end day itself is excluded: a start of 3
        // May and an end of 5 May give picks on 3 and 4 May.
        return allthings.Where(a => a.PickedAt >= startDate.Date && a.PickedAt < endDate.Date && blocksExpiry.Any(b => a.FieldNumber == b.Item1.FieldNumber && b.Item1.EffectiveDate <= a.PickedAt && (b.Item2 is null || b.Item2 > a.PickedAt.Date))).ToArray();
    }

    public IEnumerable<int> GetPickingLocationsForStation(DateTime startDate, DateTime endDate, string stationName, IEnumerable<Block> blocks)
    {
        // The lower bound is strict here, so a pick at exactly midnight on startDate is left out.
        // Picks are reduced to distinct field-and-day pairs before matching.
        var pickFieldids = allthings.Where(a=> a.StationName == stationName 
            && a.PickedAt > startDate.Date && a.PickedAt < endDate.Date)
            .Select(a=> (a.FieldNumber, a.PickedAt.Date)).Distinct().ToArray();

        // A set, so a location reached by several picks is listed once.
        HashSet<int> locationIds = new();
        var blocksExpiry = YummyEffectiveDateUtil.MatchExpiryDates(blocks, a => a.EffectiveDate, a => a.FieldNumber, a => a.ExpiryDate);

        foreach (var pick in pickFieldids)
        {
            var FieldNumber = pick.FieldNumber;
            var Date = pick.Date;

            // With no match, FirstOrDefault gives a default tuple whose Item1 is null, so the
            // check below skips that pick.
            var block = blocksExpiry.FirstOrDefault(a =>
            {
                return a.Item1.FieldNumber == FieldNumber && Date >= a.Item1.EffectiveDate
                && (a.Item2 is null || a.Item2 > Date);
            }).Item1;

            if (block is not null)
            {
                locationIds.Add(block.LocationId);
            }
        }
        return locationIds.ToArray();


    }
}
