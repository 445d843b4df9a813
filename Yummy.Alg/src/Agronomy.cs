using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using YummySeason = Yummy.Types.YummySeason;
using YummyWeek = Yummy.Types.YummyWeek;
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
        // Weight and rubbish are summed per week of the season and field.
        return prodDays
            .GroupBy(d => Tuple.Create(WeekOfSeasonDay(season, d.Day), d.FieldNumber))
            .Select(g => new FieldProductionWeek(
                g.Key.Item1,
                g.Key.Item2,
                g.Sum(x => x.Weight),
                g.Sum(x => x.RubbishWeight)));
    }

    /// <summary>
    /// Fields with no record on a day get 0, so every row has one cell per field.
    /// </summary>
    public static IEnumerable<FieldProductionDayMatrix> FieldProductionDaysToMatrix(IEnumerable<FieldProductionDay> prodDays, Field[] fields)
    {
        return prodDays
            .GroupBy(x => x.Day)
            .Select(g => new FieldProductionDayMatrix(
                g.Key,
                fields,
                fields.Select(f => g.Where(x => x.FieldNumber == f.FieldNumber).Sum(x => x.PackableWeight)).ToArray(),
                fields.Select(f => g.Where(x => x.FieldNumber == f.FieldNumber).Sum(x => x.RubbishWeight)).ToArray()));
    }

    public static IEnumerable<FieldProductionWeekMatrix> FieldProductionWeeksToMatrix(IEnumerable<FieldProductionWeek> prodWeeks, Field[] fields)
    {
        return prodWeeks
            .GroupBy(x => x.Week)
            .Select(g => new FieldProductionWeekMatrix(
                g.Key,
                fields,
                fields.Select(f => g.Where(x => x.FieldNumber == f.FieldNumber).Sum(x => x.PackableWeight)).ToArray(),
                fields.Select(f => g.Where(x => x.FieldNumber == f.FieldNumber).Sum(x => x.RubbishWeight)).ToArray()));
    }

    public static IEnumerable<PickedFieldsDay> FieldProductionDaysToGrid(IEnumerable<FieldProductionDay> prodDays, Field[] fields, YummySeason season)
    {
        return prodDays
            .GroupBy(x => x.Day)
            .Select(g => new PickedFieldsDay(
                season.SeasonStartDate.AddDays(g.Key),
                fields.Select(f =>
                {
                    // A field with no record that day still gets an entry with 0 kg, so every day
                    // has one entry per field in fields order.
                    var found = g.Where(x => x.FieldNumber == f.FieldNumber);
                    return new PickedField(f, found.Sum(x => x.Weight), found.Sum(x => x.RubbishWeight));
                }).ToArray()))
            .GroupBy(x => YummyWeek.FromDate(x.WorkDate))
            .Select(wg =>
            {
                var pdays = wg.AsEnumerable();
                // Each day is indexed by the same position i, which lines up because every day was
                // built from the same fields array.
                var data = pdays.First().PickFields;
                var weekFields = data
                    .Select((f, i) => new PickedField(f.Field, pdays.Sum(n => n.PickFields[i].PickedWeight), pdays.Sum(n => n.PickFields[i].RubbishWeight)))
                    .ToArray();
                // The week row is dated by the week key's Date, not by the first picking day.
                return new PickedFieldsDay(wg.Key.Date, weekFields);
            });
    }

    /// <summary>
    /// Fields with no plant count get the average count of the fields that have one.
    /// </summary>
    public static IEnumerable<Field> FillMissingPlantsWithAverage(IEnumerable<Field> fields)
    {
        var counted = fields.Where(f => f.NumPlants.HasValue).ToArray();
        if (counted.Length == 0) return fields;
        var average = (int)Math.Round(counted.Average(f => (double)f.NumPlants!.Value));
        return fields.Select(f => f.NumPlants.HasValue ? f
            : new Field(f.FieldYear, f.FieldNumber, f.CultivarId, f.PlantedAt, average, f.GrowerId, f.Location, f.Name)).ToArray();
    }
}
