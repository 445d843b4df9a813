/*
 * Produces a PDF of tag cards from a CR80 FO template, one card per tag number per copy, each
 * showing the number and its Code 128 B barcode. ComposeReportInfos registers two templates, and
 * the colour flag chooses which one GenerateCards renders. The engine's standard output is
 * captured and logged after each run, before any failure is raised.
 */
using System.Dynamic;
using Dorrafen.Report;
using Dorrafen.Report.Ibex;
using Yummy.Hardware;
using Yummy.Logging;

namespace Yummy.Reporter;

public class TagNumberReporter
{
    private const string REPORTNAME_TagNumberCR80PDF = "TagNumberCR80";
    private const string REPORTNAME_TagNumberCR80BWPDF = "TagNumberCR80BW";

    protected string outfolder;
    protected readonly IReportingService reportingService;
    protected readonly ILoggerFacade logger;

    public TagNumberReporter(string outputFolder, IReportingService reportingService, ILoggerFacade logger)
    {
        outfolder = outputFolder;
        this.reportingService = reportingService;
        this.logger = logger;
    }

    /// <summary>
    /// Both reports share one report type instance, so Distinct leaves a single type to register.
    /// </summary>
    public static async Task<IReportingService> CreateService()
    {
        var reportInfos = ComposeReportInfos();
        return await ReportingService.CreateAssemblyEmbedded(
            reportInfos.Select(a => a.Item2).Distinct().ToArray(), 
            System.Reflection.Assembly.GetExecutingAssembly(),
            reports: reportInfos.Select(a => a.Item1).ToArray());

    }

    public static async Task<TagNumberReporter> Create(string outputFolder, ILoggerFacade logger)
    {
        var reportingService = await CreateService();
        return new TagNumberReporter(outputFolder, reportingService, logger);
    }
    
     public async Task<string> GenerateCards(int[] tagNumbers, int copies, bool colour, string filename)
     {
         Code128BEncoder encoder = new Code128BEncoder();
         var reportVariables = new Dictionary<string, object>();
         var rows = new List<object>();

         foreach (var number in tagNumbers)
         {
             // Each number is repeated copies times in a row, and a copies value of zero or less
             // gives that number no cards.
             for (var i = 0; i < copies; i++)
             {

                 // The number's decimal text is what gets encoded, and the encoder adds the start
                 // and stop characters.
                 var scancode = new Scancode(BarcodeType.DUPLICATION,number.ToString());
                 dynamic row = new ExpandoObject(); 
                 row.TagNumber = number;
                 row.BarcodeEncoded1 = encoder.EncodeWithStartAndStop(scancode);
                 rows.Add(row);
             }
         }
         
         reportVariables["rows"] = rows;
         
         var filePath = FileTool.PrepareOutputFilePath(filename + ".pdf", outfolder);
         using var output = new FileStream(filePath, FileMode.Create, FileAccess.Write);
         // Engine output goes to memory and is logged before the result is checked, so it is kept
         // when generation fails.
         var standardOutput = new MemoryStream();
         bool result;
         if (colour) result = await reportingService.GenerateReportAsync(REPORTNAME_TagNumberCR80PDF, reportVariables, output, standardOutput);
         else result = await reportingService.GenerateReportAsync(REPORTNAME_TagNumberCR80BWPDF, reportVariables, output, standardOutput);
         string stdout = System.Text.Encoding.UTF8.GetString(standardOutput.ToArray());
         logger.Log(stdout, Category.Info, Priority.Medium);
         if (!result) throw new InvalidOperationException("Tag card report generation failed.");
         return filePath;
     }

    /// <summary>
    /// Expands a consecutive run: start 100 with count 3 gives 100, 101 and 102, and a negative
    /// count makes Enumerable.Range throw.
    /// </summary>
    public Task<string> GenerateCards(int startNumber, int numberCount, int copies, bool colour, string filename)
    {
        var tagNumbers = Enumerable.Range(startNumber, numberCount).ToArray();
        return GenerateCards(tagNumbers, copies, colour, filename);
    }

    /// <summary>
    /// Pairs each report with its type so CreateService can take both the report list and the
    /// distinct types from one source.
    /// </summary>
    protected static IEnumerable<(ReportInfo, IReportType)> ComposeReportInfos()
    {
        var type = new IbexFoReportType();

        var tagNumberCR80 = new ReportInfo(REPORTNAME_TagNumberCR80PDF, type.Name, "PassThrough")
        {
            TemplateFileName = "Yummy.Reporter.Work.tag_number_cr80.fo"
        };
        var tagNumberCR80BW = new ReportInfo(REPORTNAME_TagNumberCR80BWPDF, type.Name, "PassThrough")
        {
            TemplateFileName = "Yummy.Reporter.Work.tag_number_cr80_bw.fo"
        };
        return
        [
            (tagNumberCR80, type),
            (tagNumberCR80BW, type)
        ];
    }
}
