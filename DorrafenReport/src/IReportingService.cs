namespace Dorrafen.Report;

public interface IReportingService
{
    /// <summary>
    /// Generates the report registered under reportName into responseStream, which is flushed and left
    /// open at its end. Diagnostics go to stdout when one is given. Returns false when the report fails.
    /// checkScript has no effect.
    /// </summary>
    Task<bool> GenerateReportAsync(string reportName, IDictionary<string, object> parameters, Stream responseStream, Stream? stdout = null, bool checkScript = true);
}

/// <summary>
/// The form that 007's and 008's callers write with the named arguments data, output,
/// useRefactorReports or createFile; neither flag has an effect.
/// </summary>
public static class ReportingServiceExtensions
{
    public static Task<bool> GenerateReportAsync(this IReportingService service, string reportName, IDictionary<string, object> data, Stream output, Stream? stdout = null, bool useRefactorReports = false, bool createFile = false)
        => service.GenerateReportAsync(reportName, data, output, stdout);
}
