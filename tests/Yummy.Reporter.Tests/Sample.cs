/*
 * Builds the fixed inputs the reporter tests share: an employer, an organisation, one farm, one
 * division, two timesheet activities, and payslips for two employees over one week. Payslips turns
 * raw year-to-date records into display view models. It does this by resolving employer, item
 * types, activities, location and division against these same lists, so the type codes, activity
 * ids and farm id used in the items must match the ones declared here.
 */
using Yummy.Central;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.List;
using Yummy.Payroll;
using Yummy.Types;
using Yummy.Work;

namespace Yummy.Reporter.Tests;

/// <summary>Inputs the tests build their reports from: one employer, two employees, one week.</summary>
static class Sample
{
    /// <summary>
    /// The week is whatever YummyWeek puts around that date, taken as a date. WeekEnd is six days
    /// later, so the range covers seven days inclusive.
    /// </summary>
    public static readonly DateTime WeekStart = YummyWeek.FromDate(new DateTime(2025, 1, 6)).Date;
    public static readonly DateTime WeekEnd = WeekStart.AddDays(6);

    public static Contractor Employer(int id = 7, bool isInternal = false)
    {
        var c = new Contractor(id, "Berry Labour", null, 0.05m, 0.02m, isInternal, null,
        "Jo Boss", "0400000000", 12345678901, "Berry Labour Pty Ltd", "1 Farm Rd", "Stanthorpe", "QLD", 4380, "0746000000",
        "pay@berry.example", "CBA", 301500m, 62001m, "87654321", null, null, false, false, true, null, null, true, null,
        "Berry Labour", false, null);
        c.SetOptions(false, false);
        return c;
    }

    public static Organisation Org() => new("BF", "BF", null, "Berry Farms", new SemVersion(1, 0, 0), new SemVersion(1, 0, 0),
        new SemVersion(1, 0, 0), "http://127.0.0.1", 7, new FeatureSet(true, true, true, true), [], null);

    public static readonly Location Farm = new(1, "North Farm", null, "Granite Belt", "QLD", "BF", "NF", false);
    public static readonly Division Straw = new("STR", "Strawberries", true, false, "S1");
    public static readonly TimesheetActivity Picking = new(11, "PICK", "Picking", 1, "STR", "6000", true, false, "Harvest", false, "BF");
    public static readonly TimesheetActivity Weeding = new(12, "WEED", "Weeding", 2, "STR", "6100", false, false, "Crop care", false, "BF");

    /// <summary>
    /// These are the item type codes the payslips use: 1 hourly, 2 piece rate, 100 tax, 120 super.
    /// </summary>
    static readonly PayslipItemType[] Types =
    [
        new(1, "Hourly wage", false, false), new(2, "Piece rate wage", false, false),
        new(100, "Tax", false, false), new(120, "Super guarantee", false, false),
    ];

    /// <summary>
    /// Every item is at the farm and dated the day after the week start, so all of them fall inside
    /// the week.
    /// </summary>
    static PayslipItem Item(int type, int? activity, decimal? hours, decimal amount, decimal? qty = null, decimal? rate = null) =>
        new(0, 1, type, activity, null, qty, rate, amount, Farm.Id, hours, WeekStart.AddDays(1));

    /// <summary>Employee 101 earns 500 hourly and 300 piece rate; 102 earns 400 hourly.</summary>
    public static List<PayslipDisplayViewModel> Payslips(Contractor employer)
    {
        // Employee 101 has 20 h × 25 = 500 weeding, 100 units × 3 = 300 picking over 10 h, tax of
        // -120, and super of 92 = 0.115 × 800.
        var ytd1 = new PayslipYtd(1, WeekEnd, 101, employer.Id, null, true, WeekStart, WeekEnd, WeekEnd.AddDays(2), null, "Fund A", "M1",
            "Ann Lee", "whm", "F", 1,
            [Item(1, Weeding.Id, 20m, 500m, 20m, 25m), Item(2, Picking.Id, 10m, 300m, 100m, 3m), Item(100, null, null, -120m), Item(120, null, null, 92m)],
            null, [new PayeeAccrual(101, employer.Id, 1, 3m)], [new PayeeAccrual(101, employer.Id, 1, 40m)], null, null);
        // Employee 102 has 16 h × 25 = 400 weeding, tax of -60, and super of 46 = 0.115 × 400.
        var ytd2 = new PayslipYtd(2, WeekEnd, 102, employer.Id, null, true, WeekStart, WeekEnd, WeekEnd.AddDays(2), null, "Fund B", "M2",
            "Bo Ray", "whm", "F", 1,
            [Item(1, Weeding.Id, 16m, 400m, 16m, 25m), Item(100, null, null, -60m), Item(120, null, null, 46m)],
            null, null, null, null, null);
        return new[] { ytd1, ytd2 }.Select(y => PayslipDisplayViewModel.FromPayslip(y, [employer], Types, [Picking, Weeding], [Farm], [Straw])).ToList();
    }

    public static OrgEmployeeDto Employee(int id, string first, string last, string bsb, string account) => new(null, id, null, first, last,
        null, "NZ", new DateTime(2001, 3, 7), null, 7, "Berry Labour", null, null, true, null, "0411000000", $"{first}@mail.example",
        "2 Main St", "Stanthorpe", "QLD", "4380", "AU", 1, 25m, null, null, false, false, 123456782m, "whm", "P123", null, null,
        "CBA", null, bsb, account, "Fund A", "USI1", "M1", null, null, null, null, null, null, null, null, 1, null, 38m);

    /// <summary>
    /// Each call creates a new, uniquely named folder under the system temp path, and nothing here
    /// removes it.
    /// </summary>
    public static string TempFolder() => Directory.CreateTempSubdirectory("reporter-tests-").FullName;
}
