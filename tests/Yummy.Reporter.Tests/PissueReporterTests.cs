/*
 * Checks the two CSV files the punnet issue reporter writes to a temp folder: an issue history
 * with one line per issue, and packer totals with one column per punnet type. Each call returns
 * the path of the file it wrote, which is read back line by line.
 */
using Yummy.Employees;
using Yummy.List;
using Yummy.Logging;
using Yummy.Packing.PunnetIssue;

namespace Yummy.Reporter.Tests;

public class PissueReporterTests
{
    static readonly PunnetType Small = new(3, "250g punnet", "250g", 250, 12, false, 1, null, null, null, false, "punnet", "tray", "STR");
    static readonly PunnetType Large = new(4, "500g punnet", "500g", 500, 8, false, 2, null, null, null, false, "punnet", "tray", "STR");

    [Fact]
    public async Task Punnet_issue_history_and_packer_totals_csv()
    {
        var reporter = await PissueReporter.Create(Sample.TempFolder(), new EmptyLogger());
        var issue = new PackingPunnetDisplayVM(Guid.NewGuid(), 101, "Ann Lee", new DateTime(2025, 1, 6, 7, 30, 0), 3, "250g punnet", 120,
            false, false, "R1", "Shed", null, "Berry Labour");
        var history = File.ReadAllLines(await reporter.HistorySheet([issue], "history.csv"));
        Assert.Equal(2, history.Length);
        Assert.StartsWith("Issued at,Action,Employee id,Employee,Employer,Punnet type,Quantity,Receipt,Station", history[0]);
        // Issue times are written as yyyy-MM-dd HH:mm.
        Assert.Contains("2025-01-06 07:30", history[1]);
        Assert.Contains("Ann Lee,Berry Labour,250g punnet,120,R1,Shed", history[1]);

        var totals = new[] { new PackerTotal(101, [(3, 300), (4, 40), (3, 20)], new DateTime(2025, 1, 10)) };
        var employees = new[] { new EmployeeSummary(101, "Ann", "Lee", null, true, 7, null, null) };
        var lines = File.ReadAllLines(await reporter.PackerTotals(totals, [Large, Small], employees, "totals.csv"));
        // Type 3 is summed over its two entries, 300 + 20 = 320, and the name is first and last
        // name joined by a space. The columns come out 250g before 500g even though the larger
        // type is passed first.
        Assert.Equal(["Employee id,Employee,Last worked,250g punnet,500g punnet", "101,Ann Lee,2025-01-10,320,40"], lines);
    }
}
