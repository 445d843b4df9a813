/*
 * Renders the reporters' PDFs through XSL-FO and the fop command, then checks page counts and,
 * once, that the barcode font is in the output. Each test writes into a sample temp folder, and
 * each reporter is made with Create and returns the path of the file it writes. Pages counts page
 * objects in the raw PDF text, so the tests depend on how many items fit a page, not on layout
 * details.
 */
using System.Text.RegularExpressions;
using Yummy.Employees;
using Yummy.Hardware;
using Yummy.Logging;
using Yummy.Reporter.Barcodes;
using Yummy.Reporter.Dongas;
using Yummy.Reporter.Employees;

namespace Yummy.Reporter.Tests;

/// <summary>PDFs made from XSL-FO templates by FOP (Debian package fop).</summary>
public class PdfTests
{
    static int Pages(string path)
    {
        // Latin-1 maps every byte to one character, so binary PDF streams read without decoding
        // errors.
        var pdf = File.ReadAllText(path, System.Text.Encoding.Latin1);
        Assert.StartsWith("%PDF", pdf);
        // The [^s] keeps the /Pages tree nodes from being counted as pages; a /Page directly at
        // the end of the text would be missed.
        return Regex.Matches(pdf, @"/Type\s*/Page[^s]").Count;
    }

    [Fact]
    public async Task Employee_forms_and_id_sheet()
    {
        var folder = Sample.TempFolder();
        var reporter = await EmployeesReporter.Create(folder, new EmptyLogger());
        var employee = Sample.Employee(101, "Ann", "Lee", "062000", "12345678");

        var summary = new SecondVisaWorkSummary(Sample.WeekStart, Sample.WeekEnd.AddDays(80), 88, 101);
        Assert.Equal(1, Pages(await reporter.GenerateSecondVisaForm(employee, [Sample.Employer()], summary)));
        Assert.Equal(1, Pages(await reporter.GenerateSecondVisaForm(employee, [], summary)));   // no contractor on record: its boxes stay blank
        Assert.Equal(1, Pages(await reporter.GenerateBlankSecondVisaForm()));

        var cards = Enumerable.Range(101, 12).Select(i => new EmployeeCardVM(i, null, "Ann", "Lee", null, "Berry Labour", null, "North Farm"));
        Assert.Equal(2, Pages(await reporter.GenerateEmployeeIdSheet(cards, "ids")));   // 10 cards a page
    }

    [Fact]
    public async Task Tag_number_cards_and_barcode_label_sheets()
    {
        var folder = Sample.TempFolder();
        var tags = await TagNumberReporter.Create(folder, new EmptyLogger());
        Assert.Equal(4, Pages(await tags.GenerateCards(500, 2, 2, true, "tags")));        // a card for each copy of each number
        Assert.Equal(1, Pages(await tags.GenerateCards([7], 1, false, "tag-bw")));

        var labels = await BarcodeReporter.Create(folder, new EmptyLogger());
        // 31 labels: 30 fill the first page and the last one opens a second.
        var codes = Enumerable.Range(1, 31).Select(i => new BarcodeShortVM($"Bin {i}", new Scancode(BarcodeType.Code128B, $"B{i:000}"))).ToList();
        var sheet = await labels.GenerateSheet3x10(codes, "bins");
        Assert.Equal(2, Pages(sheet));                                                    // 30 labels a page
        Assert.Contains("LibreBarcode128", File.ReadAllText(sheet, System.Text.Encoding.Latin1));   // the barcode font is found
        // Three labels fit on one 2x5 sheet page.
        Assert.Equal(1, Pages(await labels.GenerateSheet2x5(codes.Take(3).Select(c => new BarcodeTitleCaptionVM(c.Title, "caption", c.Scancode)).ToList(), "bins2x5")));
    }

    [Fact]
    public async Task Dongas_overview_and_rent_audit()
    {
        var reporter = await DongasReporter.Create(Sample.TempFolder(), new EmptyLogger());
        var donga = new Donga(3, "D3", 4, 90m, 200m, "", 1);
        var stay = new DongaOccupancyRecord(1, 3, 101, Sample.WeekStart, null, 90m, 200m, true, Sample.WeekStart, null);   // key not returned
        var employee = new EmployeeSummary(101, "Ann", "Lee", null, true, 7, null, null);
        // A single stay of one employee fits on one page.
        Assert.Equal(1, Pages(await reporter.GenerateOverviewPDF([new ExtendedDongaOccupancyViewModel(employee, stay, donga, 40m)])));
        var weeks = new List<WeeklyRentReport> { new(Sample.WeekEnd, 50m, 50m, 90m, 40m) };
        Assert.Equal(1, Pages(await reporter.GenerateAuditPDF([new RentAuditReport(101, "Ann Lee", Sample.WeekStart, null, 90m, weeks)])));
    }
}
