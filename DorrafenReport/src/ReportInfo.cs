namespace Dorrafen.Report;

/// <summary>
/// A report the reporting service knows by name: the report type that renders it (IReportType.Name),
/// its script step and its template (a manifest resource name in the service's assembly).
/// </summary>
public class ReportInfo
{
    /// <summary>The data goes to the template as it is.</summary>
    internal const string PassThrough = "PassThrough";
    /// <summary>The report class's practice(format, data) prepares the data first (see ReportingService).</summary>
    internal const string Cs = "Cs";

    public ReportInfo(string name, string reportTypeName, string scriptName, string? templateFileName = null)
    {
        Name = name;
        ReportTypeName = reportTypeName;
        ScriptName = scriptName;
        TemplateFileName = templateFileName;
    }

    public string Name { get; }
    public string ReportTypeName { get; }
    public string ScriptName { get; }
    /// <summary>Manifest resource name of the template; null for a report without one.</summary>
    public string? TemplateFileName { get; set; }

    public class Builder
    {
        private string name, reportTypeName, scriptName;
        private string? templateFileName;

        private Builder Set(string name, string reportTypeName, string scriptName)
        {
            this.name = name;
            this.reportTypeName = reportTypeName;
            this.scriptName = scriptName;
            return this;
        }

        public Builder CsXml(string name) => Set(name, ReportTypes.XmlReportType.TypeName, Cs);
        public Builder CsCsv(string name) => Set(name, ReportTypes.CsvReportType.TypeName, Cs);
        public Builder NoScriptXml(string name) => Set(name, ReportTypes.XmlReportType.TypeName, PassThrough);
        public Builder NoScriptCsv(string name, string? templateFileName = null) => Set(name, ReportTypes.CsvReportType.TypeName, PassThrough).TemplateFileName(templateFileName);
        public Builder NoScript(string name, IReportType reportType, string templateFileName) => Set(name, reportType.Name, PassThrough).TemplateFileName(templateFileName);

        public Builder TemplateFileName(string? templateFileName)
        {
            this.templateFileName = templateFileName;
            return this;
        }

        public ReportInfo Build() => new ReportInfo(name, reportTypeName, scriptName, templateFileName);
    }
}
