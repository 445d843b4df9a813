/*
 * Turns lists of barcode view models into PDF label sheets by filling report templates. Each
 * Generate method groups the entries into rows of one, two or three cells and encodes each
 * scancode with the Code128BEncoder's EncodeWithStartAndStop. It stores the rows under "rows" in a
 * parameter dictionary and renders a named report into a timestamped file in the output folder.
 * The report names are registered in ComposeReportInfos, which CreateService hands to the
 * reporting service, so every name a Generate method passes must be registered there. The
 * renderer's stdout is captured in memory and logged at info level, and each method returns the
 * path it wrote.
 */
using System.Dynamic;
using Yummy.Hardware;
using Yummy.Logging;

namespace Yummy.Reporter.Barcodes;

public class BarcodeReporter
{
    /// <summary>
    /// Each REPORTNAME constant appears twice: as the reportName a Generate method passes to
    /// GenerateReportAsync, and as the name of a ReportInfo in ComposeReportInfos. Renaming one
    /// without the other breaks the link.
    /// </summary>
    private const string REPORTNAME_BarcodeSheet3x10PDF = "BarcodeSheet3x10PDF";
    private const string REPORTNAME_BarcodeSheet3x10OffsetPDF = "BarcodeSheet3x10OffsetPDF";
    private const string REPORTNAME_BarcodeCaptionedSheet3x10OffsetPDF = "BarcodeCaptionedSheet3x10OffsetPDF";
    private const string REPORTNAME_BarcodeCaptionedSheet3x10OffsetFlipPDF = "BarcodeCaptionedSheet3x10OffsetFlipPDF";
    private const string REPORTNAME_BarcodeSheet1x10PDF = "BarcodeSheet1x10PDF";
    private const string REPORTNAME_BarcodeCaptionedSheet1x10PDF = "BarcodeCaptionedSheet1x10PDF";
    private const string REPORTNAME_BarcodeSheet2x5PDF = "BarcodeSheet2x5PDF";
    private const string REPORTNAME_BarcodeCaptionedSheet2x5PDF = "BarcodeCaptionedSheet2x5PDF";
    private const string REPORTNAME_BarcodeSheet2Foldx5PDF = "BarcodeSheet2Foldx5PDF";
    
    /// <summary>
    /// Not readonly, but only the constructor assigns it. Every Generate method passes it to
    /// FileTool.PrepareOutputFilePath to place the PDF.
    /// </summary>
    protected string outfolder;
    /// <summary>
    /// Generate methods look reports up by the REPORTNAME constants, so this service needs those
    /// names registered, as CreateService does.
    /// </summary>
    protected readonly Dorrafen.Report.IReportingService reportingService;
    protected readonly Yummy.Logging.ILoggerFacade logger;

    /// <summary>
    /// Stores the three dependencies as given, with no null checks. Create builds a matching
    /// reporting service and then calls this constructor.
    /// </summary>
    public BarcodeReporter(string outputFolder, Dorrafen.Report.IReportingService reportingService, ILoggerFacade logger) {
        outfolder = outputFolder;
        this.reportingService = reportingService;
        this.logger = logger;
    }

    /// <summary>
    /// Builds the report infos and report types, then passes them with the executing assembly to
    /// CreateAssemblyEmbedded. The TemplateFileName values, such as
    /// "Yummy.Reporter.Barcodes.barcode_sheet_3x10.fo", are therefore resolved against this
    /// assembly.
    /// </summary>
    public static async Task<Dorrafen.Report.IReportingService> CreateService()
    {
        var (reportInfos, reportTypes) = BarcodeReporter.ComposeReportInfos();
        return await Dorrafen.Report.ReportingService.CreateAssemblyEmbedded(
            reportTypes, System.Reflection.Assembly.GetExecutingAssembly(), reportInfos);
    }

    /// <summary>
    /// Convenience factory that awaits CreateService and then wraps the result, so callers need not
    /// call ComposeReportInfos themselves.
    /// </summary>
    public static async Task<BarcodeReporter> Create(string outputFolder, ILoggerFacade logger)
    {
        var reportingService = await CreateService();
        return new BarcodeReporter(outputFolder, reportingService, logger);
    }

    // 2 pages AFX23
    // 3 cols x 10 rows
    public async Task<string> GenerateSheet3x10(List<BarcodeShortVM> barcodes, string filename)
    {
        var encoder = new Code128BEncoder();
        // Parameter dictionary handed to the renderer. Its only key is "rows", a list with one
        // dynamic object per printed row.
        var vm = new Dictionary<string, object>();
        var rows = new List<object>();
        // Steps through the list three at a time; n and m are the indices of the second and third
        // cells. With 7 barcodes, i takes 0, 3 and 6, giving 3 rows; in the last row only cell 1
        // is filled, and cells 2 and 3 get empty title and encoded strings. An empty list yields
        // no rows, but a PDF is still rendered.
        for (int i = 0; i < barcodes.Count; i+=3) {
            int n = i + 1;
            int m = i + 2;
            // An ExpandoObject lets the Title and BarcodeEncoded properties be added by name. The
            // renderer receives these names as the row fields, so they must stay in step with the
            // template.
            var row = new ExpandoObject();
            ((dynamic)row).Title1 = barcodes[i].Title;
            ((dynamic)row).BarcodeEncoded1 = encoder.EncodeWithStartAndStop(barcodes[i].Scancode);
            ((dynamic)row).Title2 = n < barcodes.Count ? barcodes[n].Title : "";
            ((dynamic)row).BarcodeEncoded2 = n < barcodes.Count ? encoder.EncodeWithStartAndStop(barcodes[n].Scancode) : "";
            ((dynamic)row).Title3 = m < barcodes.Count ? barcodes[m].Title : "";
            ((dynamic)row).BarcodeEncoded3 = m < barcodes.Count ? encoder.EncodeWithStartAndStop(barcodes[m].Scancode) : "";
            rows.Add(row);
        }
        vm["rows"] = rows;
        // The name is built as filename, "-", the local time as "yyyy-MM-dd HH:mm", and then
        // ".pdf". Two calls with the same filename in the same minute give the same name, and
        // FileMode.Create below then truncates the earlier file.
        var path = FileTool.PrepareOutputFilePath(filename + "-" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm") + ".pdf", this.outfolder);
        // The renderer writes the PDF straight into this stream, which is disposed when the
        // method returns or throws.
        using var fs = new System.IO.FileStream(path,
            System.IO.FileMode.Create,
            System.IO.FileAccess.Write
        );
        // Collects whatever the renderer writes to its standard output while it builds the PDF.
        var stdout = new MemoryStream();
        // Awaited before stdout is read, so the captured text is complete when it is logged.
        await this.reportingService.GenerateReportAsync(
            reportName: REPORTNAME_BarcodeSheet3x10PDF,
            parameters: vm,
            responseStream: fs,
            stdout: stdout,
            checkScript: true
        );
        // stdout
        string stdoutText = System.Text.Encoding.UTF8.GetString(stdout.ToArray());
        // Logged at info level on every successful run, even when the renderer wrote nothing.
        logger.Log(stdoutText, Category.Info);
        // The returned path is the one chosen by PrepareOutputFilePath. The file stream is
        // disposed as the method exits, which closes the PDF.
        return path;
    }
    
    // 2 pages AFX23 offset
    // 3 cols x 10 rows
    public async Task<string> GenerateSheet3x10Offset(List<BarcodeShortVM> barcodes, string filename)
    {
        // Same row building as GenerateSheet3x10 for BarcodeShortVM; only the report name differs.
        var encoder = new Code128BEncoder();
        var vm = new Dictionary<string, object>();
        var rows = new List<object>();
        for (int i = 0; i < barcodes.Count; i+=3) {
            int n = i + 1;
            int m = i + 2;
            var row = new ExpandoObject();
            ((dynamic)row).Title1 = barcodes[i].Title;
            ((dynamic)row).BarcodeEncoded1 = encoder.EncodeWithStartAndStop(barcodes[i].Scancode);
            ((dynamic)row).Title2 = n < barcodes.Count ? barcodes[n].Title : "";
            ((dynamic)row).BarcodeEncoded2 = n < barcodes.Count ? encoder.EncodeWithStartAndStop(barcodes[n].Scancode) : "";
            ((dynamic)row).Title3 = m < barcodes.Count ? barcodes[m].Title : "";
            ((dynamic)row).BarcodeEncoded3 = m < barcodes.Count ? encoder.EncodeWithStartAndStop(barcodes[m].Scancode) : "";
            rows.Add(row);
        }
        vm["rows"] = rows;
        var path = FileTool.PrepareOutputFilePath(filename + "-" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm") + ".pdf", this.outfolder);
        using var fs = new System.IO.FileStream(path,
            System.IO.FileMode.Create,
            System.IO.FileAccess.Write
        );
        var stdout = new MemoryStream();
        // Uses the offset template registered in ComposeReportInfos under
        // REPORTNAME_BarcodeSheet3x10OffsetPDF.
        await this.reportingService.GenerateReportAsync(
            reportName: REPORTNAME_BarcodeSheet3x10OffsetPDF,
            parameters: vm,
            responseStream: fs,
            stdout: stdout,
            checkScript: true
        );
        // stdout
        string stdoutText = System.Text.Encoding.UTF8.GetString(stdout.ToArray());
        logger.Log(stdoutText, Category.Info);
        return path;
    }

    // 2 pages AFX23 offset
    // 3 cols x 10 rows
    public async Task<string> GenerateSheet3x10Offset(List<BarcodeTitleCaptionVM> barcodes, string filename)
    {
        // Overload for BarcodeTitleCaptionVM that adds Caption1 to Caption3 to each row. Empty
        // cells past the end of the list get "" for the caption too.
        var encoder = new Code128BEncoder();
        var vm = new Dictionary<string, object>();
        var rows = new List<object>();
        for (int i = 0; i < barcodes.Count; i+=3) {
            int n = i + 1;
            int m = i + 2;
            var row = new ExpandoObject();
            ((dynamic)row).Title1 = barcodes[i].Title;
            ((dynamic)row).BarcodeEncoded1 = encoder.EncodeWithStartAndStop(barcodes[i].Scancode);
            ((dynamic)row).Caption1 = barcodes[i].Caption;
            
            ((dynamic)row).Title2 = n < barcodes.Count ? barcodes[n].Title : "";
            ((dynamic)row).BarcodeEncoded2 = n < barcodes.Count ? encoder.EncodeWithStartAndStop(barcodes[n].Scancode) : "";
            ((dynamic)row).Caption2 = n < barcodes.Count ? barcodes[n].Caption : "";
            
            ((dynamic)row).Title3 = m < barcodes.Count ? barcodes[m].Title : "";
            ((dynamic)row).BarcodeEncoded3 = m < barcodes.Count ? encoder.EncodeWithStartAndStop(barcodes[m].Scancode) : "";
            ((dynamic)row).Caption3 = m < barcodes.Count ? barcodes[m].Caption : "";
            rows.Add(row);
        }
        vm["rows"] = rows;
        var path = FileTool.PrepareOutputFilePath(filename + "-" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm") + ".pdf", this.outfolder);
        using var fs = new System.IO.FileStream(path,
            System.IO.FileMode.Create,
            System.IO.FileAccess.Write
        );
        var stdout = new MemoryStream();
        // Captioned entries go to the captioned offset template, not the plain offset one.
        await this.reportingService.GenerateReportAsync(
            reportName: REPORTNAME_BarcodeCaptionedSheet3x10OffsetPDF,
            parameters: vm,
            responseStream: fs,
            stdout: stdout,
            checkScript: true
        );
        // stdout 
        string stdoutText = System.Text.Encoding.UTF8.GetString(stdout.ToArray());
        logger.Log(stdoutText, Category.Info);
        return path;
    }

    // 1 pages AFX23
    // 1 cols x 10 rows
    public async Task<string> GenerateSheet1x10(List<BarcodeShortVM> barcodes, string filename)
    {
        var encoder = new Code128BEncoder();
        var vm = new Dictionary<string, object>();
        var rows = new List<object>();
        // One barcode per row with no padding cells. With 25 barcodes the result is 25 rows, and
        // any split into pages is left to the template.
        for (int i = 0; i < barcodes.Count; i++) {
            var row = new ExpandoObject();
            ((dynamic)row).Title1 = barcodes[i].Title;
            ((dynamic)row).BarcodeEncoded1 = encoder.EncodeWithStartAndStop(barcodes[i].Scancode);
            rows.Add(row);
        }
        vm["rows"] = rows;
        var path = FileTool.PrepareOutputFilePath(filename + "-" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm") + ".pdf", this.outfolder);
        using var fs = new System.IO.FileStream(path,
            System.IO.FileMode.Create,
            System.IO.FileAccess.Write
        );
        var stdout = new MemoryStream();
        await this.reportingService.GenerateReportAsync(
            reportName: REPORTNAME_BarcodeSheet1x10PDF,
            parameters: vm,
            responseStream: fs,
            stdout: stdout,
            checkScript: true
        );
        // stdout
        string stdoutText = System.Text.Encoding.UTF8.GetString(stdout.ToArray());
        logger.Log(stdoutText, Category.Info);
        return path;
    }
    
    public async Task<string> GenerateSheet1x10(List<BarcodeTitleCaptionVM> barcodes, string filename)
    {
        // Captioned single-column variant that adds Caption1 to each row. Its report is registered
        // through the Builder rather than the ReportInfo constructor.
        var encoder = new Code128BEncoder();
        var vm = new Dictionary<string, object>();
        var rows = new List<object>();
        for (int i = 0; i < barcodes.Count; i++) {
            var row = new ExpandoObject();
            ((dynamic)row).Title1 = barcodes[i].Title;
            ((dynamic)row).Caption1 = barcodes[i].Caption;
            ((dynamic)row).BarcodeEncoded1 = encoder.EncodeWithStartAndStop(barcodes[i].Scancode);
            rows.Add(row);
        }
        vm["rows"] = rows;
        var path = FileTool.PrepareOutputFilePath(filename + "-" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm") + ".pdf", this.outfolder);
        using var fs = new System.IO.FileStream(path,
            System.IO.FileMode.Create,
            System.IO.FileAccess.Write
        );
        var stdout = new MemoryStream();
        await this.reportingService.GenerateReportAsync(
            reportName: REPORTNAME_BarcodeCaptionedSheet1x10PDF,
            parameters: vm,
            responseStream: fs,
            stdout: stdout,
            checkScript: true
        );
        // stdout
        string stdoutText = System.Text.Encoding.UTF8.GetString(stdout.ToArray());
        logger.Log(stdoutText, Category.Info);
        return path;
    }

    // 1 pages AFX23
    // 2 cols x 5 rows
    public async Task<string> GenerateSheet2x5(List<BarcodeShortVM> barcodes, string filename)
    {
        var encoder = new Code128BEncoder();
        var vm = new Dictionary<string, object>();
        var barcodeRows = new List<object>();
        // Steps two at a time. With 5 barcodes, i takes 0, 2 and 4, giving 3 rows, and the last
        // row's second cell gets empty strings.
        for (int i = 0; i < barcodes.Count; i+=2) {
            int n = i + 1;
            var row = new ExpandoObject();
            ((dynamic)row).Title1 = barcodes[i].Title;
            ((dynamic)row).BarcodeEncoded1 = encoder.EncodeWithStartAndStop(barcodes[i].Scancode);
            ((dynamic)row).Title2 = n < barcodes.Count ? barcodes[n].Title : "";
            ((dynamic)row).BarcodeEncoded2 = n < barcodes.Count ? encoder.EncodeWithStartAndStop(barcodes[n].Scancode) : "";
            barcodeRows.Add(row);
        }
        vm["rows"] = barcodeRows;
        var path = FileTool.PrepareOutputFilePath(filename + "-" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm") + ".pdf", this.outfolder);
        using var fs = new System.IO.FileStream(path,
            System.IO.FileMode.Create,
            System.IO.FileAccess.Write
        );
        var stdout = new MemoryStream();
        await this.reportingService.GenerateReportAsync(
            reportName: REPORTNAME_BarcodeSheet2x5PDF,
            parameters: vm,
            responseStream: fs,
            stdout: stdout,
            checkScript: true
        );
        // stdout
        string stdoutText = Dorrafen.Report.Utils.StreamTool.ToUtf8String(stdout);
        logger.Log(stdoutText, Category.Info);
        return path;
    }

    public async Task<string> GenerateSheet2x5(List<BarcodeTitleCaptionVM> barcodes, string filename)
    {
        // Captioned two-column variant that pads a missing second cell with empty title, caption
        // and encoded strings.
        var encoder = new Code128BEncoder();
        var vm = new Dictionary<string, object>();
        var barcodeRows = new List<object>();
        for (int i = 0; i < barcodes.Count; i+=2) {
            int n = i + 1;
            var row = new ExpandoObject();
            ((dynamic)row).Title1 = barcodes[i].Title;
            ((dynamic)row).Caption1 = barcodes[i].Caption;
            ((dynamic)row).BarcodeEncoded1 = encoder.EncodeWithStartAndStop(barcodes[i].Scancode);
            ((dynamic)row).Title2 = n < barcodes.Count ? barcodes[n].Title : "";
            ((dynamic)row).Caption2 = n < barcodes.Count ? barcodes[n].Caption : "";
            ((dynamic)row).BarcodeEncoded2 = n < barcodes.Count ? encoder.EncodeWithStartAndStop(barcodes[n].Scancode) : "";
            barcodeRows.Add(row);
        }
        vm["rows"] = barcodeRows;
        var path = FileTool.PrepareOutputFilePath(filename + "-" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm") + ".pdf", this.outfolder);
        using var fs = new System.IO.FileStream(path,
            System.IO.FileMode.Create,
            System.IO.FileAccess.Write
        );
        var stdout = new MemoryStream();
        // Rendered with the captioned 2x5 report, which is also registered through the Builder's
        // NoScript form.
        await this.reportingService.GenerateReportAsync(
            reportName: REPORTNAME_BarcodeCaptionedSheet2x5PDF,
            parameters: vm,
            responseStream: fs,
            stdout: stdout,
            checkScript: true
        );
        // stdout
        string stdoutText = Dorrafen.Report.Utils.StreamTool.ToUtf8String(stdout);
        logger.Log(stdoutText, Category.Info);
        return path;
    }

    /// <summary>
    /// Creates a single IbexFoReportType, and every ReportInfo refers to it through
    /// reportType.Name. Six infos use the constructor with "PassThrough" and a TemplateFileName.
    /// The two captioned 1x10 and 2x5 infos go through ReportInfo.Builder().NoScript with the same
    /// report type and a template name.
    /// </summary>
    protected static (Dorrafen.Report.ReportInfo[], Dorrafen.Report.IReportType[]) ComposeReportInfos()
    {
        var reportType = new Dorrafen.Report.Ibex.IbexFoReportType();
        var reportInfo_sheet3x10 = new Dorrafen.Report.ReportInfo(REPORTNAME_BarcodeSheet3x10PDF, reportType.Name, "PassThrough")
        {
            TemplateFileName = "Yummy.Reporter.Barcodes.barcode_sheet_3x10.fo"
        };
        var reportInfo_sheet2x5 = new Dorrafen.Report.ReportInfo(REPORTNAME_BarcodeSheet2x5PDF, reportType.Name, "PassThrough")
        {
            TemplateFileName = "Yummy.Reporter.Barcodes.barcode_sheet_2x5.fo"
        };
        var rinfo_sheet3x10Offset = new Dorrafen.Report.ReportInfo(REPORTNAME_BarcodeSheet3x10OffsetPDF, reportType.Name, "PassThrough")
        {
            TemplateFileName = "Yummy.Reporter.Barcodes.barcode_sheet_3x10offset.fo"
        };
        var rinfo_captionedSheet3x10Offset = new Dorrafen.Report.ReportInfo(REPORTNAME_BarcodeCaptionedSheet3x10OffsetPDF, reportType.Name, "PassThrough")
        {
            TemplateFileName = "Yummy.Reporter.Barcodes.barcode_caption_sheet_3x10offset.fo"
        };
        var rinfo_captionedSheet3x10OffsetFlip = new Dorrafen.Report.ReportInfo(REPORTNAME_BarcodeCaptionedSheet3x10OffsetFlipPDF, reportType.Name, "PassThrough")
        {
            TemplateFileName = "Yummy.Reporter.Barcodes.barcode_caption_sheet_3x10offset_flip.fo"
        };
        var reportInfo_sheet1x10 = new Dorrafen.Report.ReportInfo(REPORTNAME_BarcodeSheet1x10PDF, reportType.Name, "PassThrough")
        {
            TemplateFileName = "Yummy.Reporter.Barcodes.barcode_sheet_1x10.fo"
        };
        // Unlike the entries above, this one is given the report type object itself, not its Name,
        // together with the template name.
        var reportInfo_captionedSheet1x10 = new Dorrafen.Report.ReportInfo.Builder()
            .NoScript(REPORTNAME_BarcodeCaptionedSheet1x10PDF, reportType, "Yummy.Reporter.Barcodes.barcode_caption_sheet_1x10.fo")
            .Build();
        var reportInfo_captionedSheet2x5 = new Dorrafen.Report.ReportInfo.Builder()
            .NoScript(REPORTNAME_BarcodeCaptionedSheet2x5PDF, reportType, "Yummy.Reporter.Barcodes.barcode_caption_sheet_2x5.fo")
            .Build();
        
        // First element: all eight ReportInfo objects that CreateService registers. Second
        // element: the single report type they all share.
        return (                        
            new Dorrafen.Report.ReportInfo[] { 
                reportInfo_sheet3x10,
                reportInfo_sheet2x5, 
                rinfo_sheet3x10Offset,
                rinfo_captionedSheet3x10Offset,
                rinfo_captionedSheet3x10OffsetFlip,
                reportInfo_sheet1x10, 
                reportInfo_captionedSheet1x10, 
                reportInfo_captionedSheet2x5
            },
            new Dorrafen.Report.IReportType [] { 
                reportType 
            }
        );
    }
}
