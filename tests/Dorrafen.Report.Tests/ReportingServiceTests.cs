/*
 * Exercises the report service and two fillers in memory: an XML report rendered from expando
 * rows, the false result and stdout message for an unknown report or a missing template, and one
 * set of mixed rows written both as CSV and as an Excel sheet.
 */
using System.Dynamic;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Dorrafen.Report;
using Dorrafen.Report.Fillers;
using Dorrafen.Report.OfficeOpenXml.Fillers;
using Dorrafen.Report.ReportTypes;
using OfficeOpenXml;

namespace Dorrafen.Report.Tests;

public class ReportingServiceTests
{
    /// <summary>
    /// Builds a service that knows only the XML report type and takes its templates from this test
    /// assembly's embedded resources.
    /// </summary>
    private static Task<IReportingService> Service(params ReportInfo[] reports) =>
        ReportingService.CreateAssemblyEmbedded([new XmlReportType()], Assembly.GetExecutingAssembly(), reports);

    [Fact]
    public async Task XmlReport_ReadsExpandoRowsAndEscapesText()
    {
        var service = await Service(new ReportInfo.Builder().NoScriptXml("Label").TemplateFileName("Tests.label.xml").Build());
        dynamic tray = new ExpandoObject();
        tray.Variety = "Albion & Co <1>";
        tray.TrayCount = 12;
        var output = new MemoryStream();

        Assert.True(await service.GenerateReportAsync("Label", new Dictionary<string, object> { ["Title"] = "Pallet 7", ["Trays"] = new List<ExpandoObject> { tray } }, output));

        // Rewinds the output so the XML is parsed from its start.
        output.Position = 0;
        var doc = XDocument.Load(output);
        var cells = doc.Descendants().Where(e => e.Name.LocalName == "Paragraph").Select(e => e.Value).ToArray();
        // The text goes in with & and < and comes back unchanged, so the writer escaped it;
        // unescaped, XDocument.Load would have thrown.
        Assert.Equal(["Pallet 7", "Albion & Co <1>", "12"], cells);
    }

    [Fact]
    public async Task UnknownReportOrMissingTemplate_ReturnsFalseAndSaysWhyOnStdout()
    {
        var service = await Service(new ReportInfo("NoTemplate", "xml", "PassThrough") { TemplateFileName = "Tests.missing.xml" });
        var stdout = new MemoryStream();

        // Both calls write to one stdout stream, so its log holds both reasons.
        Assert.False(await service.GenerateReportAsync("Nope", new Dictionary<string, object>(), new MemoryStream(), stdout));
        Assert.False(await service.GenerateReportAsync("NoTemplate", new Dictionary<string, object>(), new MemoryStream(), stdout));

        var log = Dorrafen.Report.Utils.StreamTool.ToUtf8String(stdout);
        Assert.Contains("no report named Nope", log);
        Assert.Contains("Tests.missing.xml", log);
    }

    [Fact]
    public async Task Fillers_WriteTheRowsAsCsvAndAsASheet()
    {
        var rows = new List<object>
        {
            new List<string> { "Date", "Name", "Kgs" },
            new object[] { new DateTime(2024, 7, 1), "Lee, \"Jo\"", 12.5m },
            new object?[] { null, "Ann" }
        };
        var csv = new MemoryStream();
        var xlsx = new MemoryStream();

        Assert.True(await new CsvFiller().FillAsync(null, new Dictionary<string, object> { ["rows"] = rows }, csv));
        Assert.True(await new ExcelEnumerableFiller().FillAsync(null, new Dictionary<string, object> { ["rows"] = rows }, xlsx));

        // Dates are written as yyyy-MM-dd. A field with a comma or quotes is wrapped in quotes,
        // with the inner quotes doubled. A null becomes an empty field, a short row gets no
        // padding commas, and every row ends with CRLF.
        Assert.Equal("Date,Name,Kgs\r\n2024-07-01,\"Lee, \"\"Jo\"\"\",12.5\r\n,Ann\r\n", Encoding.UTF8.GetString(csv.ToArray()));
        xlsx.Position = 0;
        using var package = new ExcelPackage(xlsx);
        var sheet = package.Workbook.Worksheets.First();
        // Cells are indexed from 1 by row, then column, so [1, 3] is the header's third cell.
        Assert.Equal("Kgs", sheet.Cells[1, 3].Value);
        Assert.Equal(new DateTime(2024, 7, 1), sheet.Cells[2, 1].GetValue<DateTime>());
        Assert.Equal(12.5m, sheet.Cells[2, 3].GetValue<decimal>());
        Assert.Equal("Ann", sheet.Cells[3, 2].Value);
    }
}
