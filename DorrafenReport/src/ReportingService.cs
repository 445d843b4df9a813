// Template convention (the report templates are embedded resources read when a report is generated):
// - Scriban syntax (Scriban 5.5.1).
// - The model is the data dictionary handed to GenerateReportAsync (after the Cs step for a Cs report):
//   each key is a top-level variable of the same name, e.g. {{ EmployerName }}, {{ for r in rows }}.
// - Members of dictionaries, ExpandoObjects and .NET objects are read under their C# names, as written:
//   {{ r.LocationName }}, {{ employer.ContractorName }} (no snake_case renaming). Scriban's own functions
//   keep their names: string.pad_left, math.format, date.to_string, html.escape...
// - Values print with the invariant culture (12.5, not 12,5); format with math.format / date.to_string.
// - {{~ trims the spaces before a tag on its line, ~}} the spaces and the line break after it: write a
//   line holding only a statement as {{~ for r in rows ~}} / {{~ end ~}} and it leaves nothing behind.
// - xml/wpfxaml and ibexfo templates make XML (FlowDocument XAML, XSL-FO): pass text values through
//   html.escape. The output is written as UTF-8 without a byte order mark. XSL-FO draws Code-128
//   barcodes in font-family="Libre Barcode 128".
// - csv: a report without a template writes data["rows"] (lists of cells, header first) itself.
// Yummy.Reporter/Templates holds worked examples of csv, xml and ibexfo templates.
using System.Reflection;
using Dorrafen.Report.Utils;

namespace Dorrafen.Report;

/// <summary>
/// Keeps report types by name and reports by name; a report is rendered from its template, read from
/// the assembly's embedded resources when it is generated.
/// </summary>
public class ReportingService : IReportingService
{
    private readonly Dictionary<string, IReportType> reportTypes = new();
    private readonly Dictionary<string, ReportInfo> reports = new();
    private readonly Assembly assembly;

    private ReportingService(IEnumerable<IReportType> reportTypes, Assembly assembly, IEnumerable<ReportInfo> reports)
    {
        this.assembly = assembly;
        foreach (var type in reportTypes)
            this.reportTypes.TryAdd(type.Name, type);
        foreach (var report in reports)
            this.reports[report.Name] = report;
    }

    /// <summary>options is not used.</summary>
    public static Task<IReportingService> CreateAssemblyEmbedded(IEnumerable<IReportType> reportTypes, Assembly assembly, IEnumerable<ReportInfo> reports, IDictionary<string, object>? options = null)
        => Task.FromResult<IReportingService>(new ReportingService(reportTypes, assembly, reports));

    public async Task<bool> GenerateReportAsync(string reportName, IDictionary<string, object> parameters, Stream responseStream, Stream? stdout = null, bool checkScript = true)
    {
        try
        {
            if (!reports.TryGetValue(reportName, out var report))
                throw new KeyNotFoundException($"no report named {reportName}");
            if (!reportTypes.TryGetValue(report.ReportTypeName, out var type))
                throw new KeyNotFoundException($"no report type {report.ReportTypeName}");
            var data = new Dictionary<string, object>(parameters);
            if (report.ScriptName == ReportInfo.Cs)
                await PrepareAsync(report, data);
            await type.WriteAsync(report.TemplateFileName == null ? null : ReadTemplate(report.TemplateFileName), data, responseStream);
            await responseStream.FlushAsync();
            return true;
        }
        catch (Exception e)
        {
            if (stdout != null)
            {
                using var log = new StreamWriter(stdout, leaveOpen: true);
                log.WriteLine($"{reportName}: {(e is TargetInvocationException { InnerException: { } inner } ? inner : e).Message}");
            }
            return false;
        }
    }

    private string ReadTemplate(string name)
    {
        using var stream = assembly.GetManifestResourceStream(name)
            ?? throw new FileNotFoundException($"template {name} is not embedded in {assembly.GetName().Name}");
        return stream.ToUtf8String();
    }

    /// <summary>
    /// The Cs step: the practice(format, data) method of the class in the assembly whose static
    /// GetReportInfos() registers the report adds the keys its templates read. format is the report
    /// type's name.
    /// </summary>
    private async Task PrepareAsync(ReportInfo report, Dictionary<string, object> data)
    {
        var owner = assembly.GetTypes().FirstOrDefault(t =>
                t.GetMethod("GetReportInfos", BindingFlags.Public | BindingFlags.Static, Type.EmptyTypes)?.Invoke(null, null) is IEnumerable<ReportInfo> infos
                && infos.Any(i => i.Name == report.Name))
            ?? throw new InvalidOperationException($"no class in {assembly.GetName().Name} registers {report.Name} through GetReportInfos()");
        var practice = owner.GetMethod("practice", [typeof(string), typeof(Dictionary<string, object>)])
            ?? throw new InvalidOperationException($"{owner.Name} has no practice(string, Dictionary<string, object>)");
        var instance = owner.GetConstructor([typeof(IReportingService)]) is { } ctor
            ? ctor.Invoke([this])
            : Activator.CreateInstance(owner);
        await (Task)practice.Invoke(instance, [report.ReportTypeName, data])!;
    }
}
