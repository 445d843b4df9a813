/*
 * Renders the Scriban template to XSL-FO text, then has ibex4's FODocument turn that text into PDF
 * written to the output stream.
 */
using System.Text;
using Dorrafen.Report.ReportTypes;

namespace Dorrafen.Report.Ibex;

/// <summary>XSL-FO made from a template, rendered to PDF by Ibex.</summary>
public class IbexFoReportType : TextReportType
{
    internal new const string TypeName = "ibexfo";
    public override string Name => TypeName;

    public override Task WriteAsync(string? template, IDictionary<string, object> data, Stream output)
    {
        // UTF-8 without a byte order mark, as the text types write.
        using var fo = new MemoryStream(new UTF8Encoding(false).GetBytes(Render(template, data)));
        new ibex4.FODocument().generate(fo, output);
        return Task.CompletedTask;
    }
}
