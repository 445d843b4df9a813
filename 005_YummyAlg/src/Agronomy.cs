using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using YummySeason = Yummy.Types.YummySeason;
using YummyWeek = Yummy.Types.YummyWeek;
using YummyUnit = Yummy.Types.YummyUnit;
using Field = Yummy.Agronomy.Field;
using FieldProductionDay = Yummy.Agronomy.FieldProductionDay;
using FieldProductionWeek = Yummy.Agronomy.FieldProductionWeek;
using FieldProductionDayMatrix = Yummy.Agronomy.FieldProductionDayMatrix;
using FieldProductionWeekMatrix = Yummy.Agronomy.FieldProductionWeekMatrix;
using PickedField = Yummy.Agronomy.PickedField;
using PickedFieldsDay = Yummy.Agronomy.PickedFieldsDay;

namespace Yummy.Alg;

public static class Agronomy
{
    internal static YummyWeek WeekOfSeasonDay(YummySeason season, int d)
    {
        // Day 0 is the season start date; day 7 falls seven days later.
        var dt = season.SeasonStartDate.AddDays((double)d);
        return YummyWeek.FromDate(dt);
    }

    public static IEnumerable<FieldProductionWeek> FieldProductionDaysToWeeks(IEnumerable<FieldProductionDay> prodDays, YummySeason season)
    {
        // Area and unit come from the first record of each week and field; if days disagree, later
        // values are dropped. Yield and Km are summed.
        return prodDays
            .GroupBy(d => Tuple.Create(WeekOfSeasonDay(season, d.Day), d.FieldNumber))
            .Select(g => new FieldProductionWeek(
                g.Key.Item2,
                g.Key.Item1,
                YummyUnit.NewHa(g.First().AreaHa),
                g.First().Unit,
                g.Sum(x => x.Yield),
                g.Sum(x => x.Km)));
    }

    /// <summary>
    /// Fields with no record on a day appear with None, so every row has one cell per field.
    /// </summary>
    public static IEnumerable<FieldProductionDayMatrix> FieldProductionDaysToMatrix(IEnumerable<FieldProductionDay> prodDays, Field[] fields)
    {
        return prodDays
            .GroupBy(x => x.Day)
            .Select(g => new FieldProductionDayMatrix(
                g.Key,
                g.First().Date,
                fields.Select(f => Tuple.Create(f, SeqModule.TryFind(FuncConvert.FromFunc<FieldProductionDay, bool>(x => x.FieldNumber == f.FieldNumber), g))).ToArray()));
    }

    public static IEnumerable<FieldProductionWeekMatrix> FieldProductionWeeksToMatrix(IEnumerable<FieldProductionWeek> prodWeeks, Field[] fields)
    {
        return prodWeeks
            .GroupBy(x => x.Week)
            .Select(g => new FieldProductionWeekMatrix(
                g.Key,
                fields.Select(f => Tuple.Create(f, SeqModule.TryFind(FuncConvert.FromFunc<FieldProductionWeek, bool>(x => x.FieldNumber == f.FieldNumber), g))).ToArray()));
    }

    public static IEnumerable<PickedFieldsDay> FieldProductionDaysToGrid(IEnumerable<FieldProductionDay> prodDays, Field[] fields, YummySeason season)
    {
        return prodDays
            .GroupBy(x => x.Day)
            .Select(g => new PickedFieldsDay(
                g.First().Date,
                fields.Select(f =>
                {
                    // A field with no record that day still gets a row with 0.0 kg, so every day
                    // has one entry per field in fields order.
                    var found = g.FirstOrDefault(x => x.FieldNumber == f.FieldNumber);
                    return found != null
                        ? new PickedField(f.FieldNumber, f.NumPlants.Value, found.Yield)
                        : new PickedField(f.FieldNumber, f.NumPlants.Value, 0.0);
                }).ToArray()))
            .GroupBy(x => YummyWeek.FromDate(x.WorkDate))
            .Select(wg =>
            {
                var pdays = wg.AsEnumerable();
                // The first day's field list sets the week's order and plants; each later day is
                // indexed by the same position i, which lines up only because every day was built
                // from the same fields array.
                var data = pdays.First().PickFields;
                var weekFields = data
                    .Select((f, i) => pdays.Aggregate(
                        new PickedField(f.FieldNumber, f.Plants, 0.0),
                        (s, n) => new PickedField(s.FieldNumber, s.Plants, s.NettoKg + n.PickFields[i].NettoKg)))
                    .ToArray();
                // The week row is dated by the week key's Date, not by the first picking day, so
                // every week row gets the same date whichever days had records.
                return new PickedFieldsDay(wg.Key.Date, weekFields);
            });
    }
}
