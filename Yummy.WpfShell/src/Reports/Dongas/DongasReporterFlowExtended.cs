/*
 * Builds WPF FlowDocuments for the overview and audit reports by running XAML templates through
 * the reporting service. Each producer sets up a new service from the base report list plus two
 * XAML templates and turns each record into a dynamic object. It then renders the report into
 * memory and loads the result with XamlReader.
 */
using System.Dynamic;
using System.Reflection;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Xml;
using Dorrafen.Report;
using Dorrafen.Report.Wpf;
using Yummy.Employees;
using Yummy.Logging;
using Yummy.Reporter.Dongas;

namespace Yummy.WpfShell.Reports.Dongas;

/// <summary>
/// Adds two template-based XAML reports to the ones DongasReporter already composes.
/// </summary>
public class DongasReporterFlowExtended : DongasReporter
{
    private const string REPORTNAME_DongasOverviewXML = "DongasOverviewXML";
    private const string REPORTNAME_DongasAuditXML = "DongasAuditXML";
    public DongasReporterFlowExtended(string outputFolder, IReportingService reportingService, ILoggerFacade logger) : base(outputFolder, reportingService, logger)
    {
    }
    /// <summary>
    /// Records are sorted by DongaNumber before conversion, so the template receives them in number
    /// order as "overviewRecords". It also receives the local time as "now" in yyyy-MM-dd HH:mm
    /// form. This method always builds its service with a new WpfXamlReportType.
    /// </summary>
    public static async Task<FlowDocument> ProduceOverviewXaml(IEnumerable<ExtendedDongaOccupancyViewModel> overview, ILoggerFacade logger)
    {
        var reportingService = await CreateService(new WpfXamlReportType());
        var parameters = new Dictionary<string, object>();

        parameters["now"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");

        var dynOverviews = new List<ExpandoObject>();

        overview = overview.OrderBy(a => a.DongaNumber).ToList();
        foreach (var o in overview)
        {
            dynamic dynOverview = ToDic(o);
            dynOverviews.Add(dynOverview);
        }//foreach
        parameters["overviewRecords"] = dynOverviews;

        var flowXaml = new MemoryStream();
        var stdout = new MemoryStream();

        // The report is rendered into the two memory streams rather than to a path in the output
        // folder.
        await reportingService.GenerateReportAsync(REPORTNAME_DongasOverviewXML, parameters, flowXaml, stdout, createFile: false);


        // ToArray does not move the stream position, so after this rewind the XmlReader below
        // starts at the first byte.
        flowXaml.Position = 0;
        var bytesXaml = flowXaml.ToArray();
        var xamlText = System.Text.Encoding.UTF8.GetString(bytesXaml);
        stdout.Position = 0;
        var rawOut = new StreamReader(stdout).ReadToEnd();

        var xReader = XmlReader.Create(flowXaml, new XmlReaderSettings());
        var document = new FlowDocument();
        document.Blocks.Add(new Paragraph(new Run("Hello")));

        try
        {
            // When the loaded root is not a FlowDocument, the as-cast gives null and null is
            // returned; load errors go on to the caller.
            document = XamlReader.Load(xReader) as FlowDocument;
        }
        catch (Exception e)
        {
            throw e;
        }
        return document;


    }//ProduceOverviewXaml

    /// <summary>
    /// Follows the same steps as ProduceOverviewXaml, but uses the caller's report type, orders
    /// records by EmployeeId and passes the list as "auditReports".
    /// </summary>
    public static async Task<FlowDocument> ProduceAuditXaml(IEnumerable<RentAuditReport> audits, IReportType xamlReportType, ILoggerFacade logger)
    {
        var reportingService = await CreateService(xamlReportType);
        var parameters = new Dictionary<string, object>();

        parameters["now"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");

        var dynOverviews = new List<ExpandoObject>();

        audits = audits.OrderBy(a => a.EmployeeId).ToList();
        foreach (var o in audits)
        {
            dynamic dynOverview = ToDic(o);
            dynOverviews.Add(dynOverview);
        }//foreach
        parameters["auditReports"] = dynOverviews;

        var flowXaml = new MemoryStream();
        var stdout = new MemoryStream();

        await reportingService.GenerateReportAsync(REPORTNAME_DongasAuditXML, parameters, flowXaml, stdout, createFile: false);


        flowXaml.Position = 0;
        var bytesXaml = flowXaml.ToArray();
        var xamlText = System.Text.Encoding.UTF8.GetString(bytesXaml);
        stdout.Position = 0;
        var rawOut = new StreamReader(stdout).ReadToEnd();


        var xReader = XmlReader.Create(flowXaml, new XmlReaderSettings());
        var document = new FlowDocument();
        document.Blocks.Add(new Paragraph(new Run("Hello")));

        try
        {
            document = XamlReader.Load(xReader) as FlowDocument;
        }
        catch (Exception e)
        {
            throw e;
        }
        return document;


    }//ProduceAuditXaml

    /// <summary>
    /// Builds a new service on every call from the combined report list. The report types are
    /// deduplicated so a type shared by several reports is registered once, and the templates are
    /// looked up in this assembly.
    /// </summary>
    private static async Task<IReportingService> CreateService(IReportType xamlReportType)
    {
        var reportInfos = ComposeReportInfos(xamlReportType);
        Assembly a = Assembly.GetExecutingAssembly();

        return await ReportingService.CreateAssemblyEmbedded(
            reportInfos.Select(a => a.Item2).Distinct().ToArray(),

            a,
            reportInfos.Select(a => a.Item1).ToArray()
            );
    }//CreateService

    protected static IEnumerable<(ReportInfo, IReportType)> ComposeReportInfos(IReportType xamlReportType)
    {
        // Base reports come first, then the two XAML reports. Both are bound to the given report
        // type and name their templates by full embedded resource name in this assembly.
        var core = DongasReporter.ComposeReportInfos();

        var repOverview = new ReportInfo(REPORTNAME_DongasOverviewXML, xamlReportType.Name, "PassThrough");
        repOverview.TemplateFileName = "Yummy.WpfShell.Reports.Dongas.DongasOverview.xml";

        var repAudit = new ReportInfo(REPORTNAME_DongasAuditXML, xamlReportType.Name, "PassThrough");
        repAudit.TemplateFileName = "Yummy.WpfShell.Reports.Dongas.DongasAudit.xml";

        var reportInfos = new List<(ReportInfo, IReportType)>();

        foreach (var r in core)
        {
            reportInfos.Add(r);
        }
        reportInfos.Add((repOverview, xamlReportType));
        reportInfos.Add((repAudit, xamlReportType));

        return reportInfos.ToArray();
    }//ComposeReportInfos

}//DongasReporterFlowExtended
