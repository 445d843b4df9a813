namespace Dorrafen.Report;

/// <summary>
/// Renders one kind of report. ReportInfo.ReportTypeName names it through Name.
/// </summary>
public interface IReportType
{
    string Name { get; }

    /// <summary>
    /// Writes the report into output. template is the template text read from the service's assembly,
    /// or null when the report has none; data is the model the template sees.
    /// </summary>
    Task WriteAsync(string? template, IDictionary<string, object> data, Stream output);
}
