/*
 * Turns one pick session's timestamped pick events into one performance row per station.
 * CreateFrom groups the events by station and orders each group by time. From the gaps between
 * consecutive picks it derives the active picking time and the average gap among the fastest
 * quarter, then copies the session's identity fields onto each row. The record's constructor and
 * Deconstruct share one fifteen-value order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Yummy.Picking.Crunch;

public record StationSessionPerfStats
{
    public StationSessionPerfStats(string OrgCode, int SessionId, DateTime WorkDate, string DivisionCode, string DivisionName, string LocationName, string ActivityName, string StationName, DateTimeOffset ModifiedAt, decimal KgsPicked, decimal WeighInCount, decimal TimeUnderThePump, decimal PeakPickerThroughput, DateTime StartTime, DateTime EndTime)
    {
        this.OrgCode = OrgCode;
        this.SessionId = SessionId;
        this.WorkDate = WorkDate;
        this.DivisionCode = DivisionCode;
        this.DivisionName = DivisionName;
        this.LocationName = LocationName;
        this.ActivityName = ActivityName;
        this.StationName = StationName;
        this.ModifiedAt = ModifiedAt;
        this.KgsPicked = KgsPicked;
        this.WeighInCount = WeighInCount;
        this.TimeUnderThePump = TimeUnderThePump;
        this.PeakPickerThroughput = PeakPickerThroughput;
        this.StartTime = StartTime;
        this.EndTime = EndTime;
    }

    public string OrgCode { get; init; }
    public int SessionId { get; init; }
    public DateTime WorkDate { get; init; }
    public string DivisionCode { get; init; }
    public string DivisionName { get; init; }
    public string LocationName { get; init; }
    public string ActivityName { get; init; }
    public string StationName { get; init; }
    public DateTimeOffset ModifiedAt { get; init; }
    public decimal KgsPicked { get; init; }
    public decimal WeighInCount { get; init; }
    public decimal TimeUnderThePump { get; init; }
    public decimal PeakPickerThroughput { get; init; }
    public DateTime StartTime { get; init; }
    public DateTime EndTime { get; init; }

    /// <summary>
    /// Requires session.SessionId to hold a value, since .Value on an empty nullable throws. Empty
    /// pickEvents yields an empty list.
    /// </summary>
    public static IEnumerable<StationSessionPerfStats> CreateFrom(string orgCode, PickSession session, IEnumerable<PickEventPerformance> pickEvents, DateTimeOffset readTime)
    {
        var stationsWithEvents = from p in pickEvents
                                 group p by p.StationName into g
                                 select new { StationName = g.Key, StationEvents = g.OrderBy(a => a.RecordedAt).ToList() };

        var stats = new List<StationSessionPerfStats>();

        foreach (var station in stationsWithEvents)
        {
            // Takes the gap in seconds between each event and the one before it, and index 0
            // yields a placeholder 0 that Skip(1) drops. Gaps of 300 seconds or more count as
            // breaks and are excluded. The rest are sorted ascending so that Take below picks the
            // shortest.
            var peakDurations = station.StationEvents.Select((pe, i) => i == 0 ? 0 : (pe.RecordedAt - station.StationEvents[i - 1].RecordedAt).TotalSeconds).Skip(1).ToList()
                .Where(gap => gap < 300).OrderBy(a => a);
            // Example: gaps of 10, 20, 30, 400, 40 and 50 keep 10 to 50, which sum to 150 seconds,
            // or 2.5 minutes.
            decimal peakMinutes = (decimal)peakDurations.Sum() / 60M;

            IEnumerable<double> quartile;
            // Four or fewer gaps are averaged whole. Otherwise the shortest Count/4 gaps are used,
            // with integer division, so the five gaps above leave only the 10-second gap.
            if (peakDurations.Count() <= 4)
                quartile = peakDurations;
            else quartile = peakDurations.Take(peakDurations.Count() / 4);

            // With no qualifying gaps, as for a station with a single event, the fallback is 3600
            // / 12 = 300 seconds between picks.
            decimal averageFor25Pct = quartile.Any() ? (decimal)quartile.Average() : 3600 / 12; // 12 picks/hr is a realistic peak
            
            // StartTime and EndTime come from all pickEvents rather than just this station, so
            // every row from one call shares them. WeighInCount is the station's event count, and
            // readTime becomes ModifiedAt.
            var x = new StationSessionPerfStats(orgCode, session.SessionId.Value, session.WorkDate, session.DivisionCode, session.DivisionName, session.LocationName, session.ActivityName, station.StationName, readTime, station.StationEvents.Sum(a => a.KgsPicked), station.StationEvents.Count(), peakMinutes, averageFor25Pct, pickEvents.Min(p => p.RecordedAt), pickEvents.Max(p => p.RecordedAt));
            stats.Add(x);
        }

        return stats;
    }

    public void Deconstruct(out string OrgCode, out int SessionId, out DateTime WorkDate, out string DivisionCode, out string DivisionName, out string LocationName, out string ActivityName, out string StationName, out DateTimeOffset ModifiedAt, out decimal KgsPicked, out decimal WeighInCount, out decimal TimeUnderThePump, out decimal PeakPickerThroughput, out DateTime StartTime, out DateTime EndTime)
    {
        OrgCode = this.OrgCode;
        SessionId = this.SessionId;
        WorkDate = this.WorkDate;
        DivisionCode = this.DivisionCode;
        DivisionName = this.DivisionName;
        LocationName = this.LocationName;
        ActivityName = this.ActivityName;
        StationName = this.StationName;
        ModifiedAt = this.ModifiedAt;
        KgsPicked = this.KgsPicked;
        WeighInCount = this.WeighInCount;
        TimeUnderThePump = this.TimeUnderThePump;
        PeakPickerThroughput = this.PeakPickerThroughput;
        StartTime = this.StartTime;
        EndTime = this.EndTime;
    }
}
