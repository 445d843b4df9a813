/*
 * Tests CacheDbTimeframe over an in-memory store, keyed by Id, placed in time by At and indexed by
 * Docket. Records of different ages fall into year, month and day blocks; the tests check lookups
 * by id and docket, period queries, the layout rebuild after an older record, and removal by
 * delete and age.
 */
using Yummy.App;

namespace Yummy.Tests;

public class CacheDbTimeframeTests
{
    public record Sale(int Id, DateTime At, string Docket);

    static CacheDbTimeframe<Sale, int> NewCache() =>
        new(new MemoryCacheStore("t"), s => s.At, s => s.Id, indexSelector: s => s.Docket);

    [Fact]
    public async Task Merge_ThenGetFindAndPeriod_AcrossYearMonthAndDayBlocks()
    {
        var cache = NewCache();
        var today = DateTime.Today;
        var old = new Sale(1, today.AddMonths(-20), "D1");
        var lastWeek = new Sale(2, today.AddDays(-6), "D2");
        var now = new Sale(3, today.AddHours(1), "D3");

        await cache.MergeAsync(new[] { now, old, lastWeek });
        // Re-merging id 2 with a new docket replaces the record and its index entry, so "D2" is no
        // longer found.
        await cache.MergeAsync(new[] { lastWeek with { Docket = "D2b" } });

        Assert.Equal(old, await cache.GetAsync(1));
        Assert.Equal("D2b", (await cache.FindAsync("D2b")).Docket);
        Assert.Null(await cache.FindAsync("D2"));
        // Seven days ago to tomorrow takes ids 2 (six days ago) and 3 (today plus one hour) in
        // that order, but not the 20-month-old id 1.
        Assert.Equal(new[] { 2, 3 }, (await cache.GetPeriodAsync(today.AddDays(-7), today.AddDays(1))).Select(s => s.Id));
        // GetBeginning gives the time of the oldest record, id 1.
        Assert.Equal(old.At, await cache.GetBeginning());
        Assert.True((await cache.PerformIntegrityCheck()).valid);
    }

    [Fact]
    public async Task A_rebuild_keeps_the_ids_and_index_of_blocks_that_stay()
    {
        var cache = NewCache();
        var now = new Sale(1, DateTime.Today, "D1");
        await cache.MergeAsync(new[] { now });

        // a record older than the first block widens the layout and rebuilds it
        await cache.MergeAsync(new[] { new Sale(2, DateTime.Today.AddYears(-4), "D2") });

        Assert.Equal(now, await cache.GetAsync(1));
        Assert.Equal(now, await cache.FindAsync("D1"));
    }

    [Fact]
    public async Task Delete_AndClearOld_RemoveRecords()
    {
        var cache = NewCache();
        var today = DateTime.Today;
        var recs = new[] { new Sale(1, today.AddYears(-2).AddDays(3), "a"), new Sale(2, today.AddDays(-1), "b"), new Sale(3, today, "c") };
        await cache.MergeAsync(recs);

        await cache.DeleteAsync(new[] { 2 });
        // Cutting at six months ago removes id 1, about two years old; id 2 is already deleted and
        // id 3 stays.
        await cache.ClearOldAsync(today.AddMonths(-6));

        Assert.Null(await cache.GetAsync(2));
        Assert.Null(await cache.GetAsync(1));
        Assert.Equal(recs[2], await cache.GetAsync(3));
    }
}
