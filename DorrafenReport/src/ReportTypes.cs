using System.Collections;
using System.Globalization;
using System.Text;
using Scriban;
using Scriban.Runtime;

namespace Dorrafen.Report.ReportTypes;

/// <summary>
/// Plain text made from a Scriban template (the convention is at the top of ReportingService).
/// The other template types derive from it.
/// </summary>
public class TextReportType : IReportType
{
    internal const string TypeName = "text";
    public virtual string Name => TypeName;

    public virtual async Task WriteAsync(string? template, IDictionary<string, object> data, Stream output)
    {
        var bytes = new UTF8Encoding(false).GetBytes(Render(template, data));
        await output.WriteAsync(bytes);
    }

    /// <summary>Renders the template with the data dictionary as its model.</summary>
    protected string Render(string? template, IDictionary<string, object> data)
    {
        if (template == null)
            throw new InvalidOperationException($"a {Name} report needs a template");
        var parsed = Template.Parse(template);
        if (parsed.HasErrors)
            throw new InvalidOperationException("template: " + string.Join("; ", parsed.Messages));
        var model = new ScriptObject();
        foreach (var kv in data)
            model[kv.Key] = kv.Value;
        // .NET members keep their C# names; loops are not limited to 1000 rows.
        var context = new TemplateContext { MemberRenamer = member => member.Name, LoopLimit = 0 };
        context.PushGlobal(model);
        return parsed.Render(context);
    }
}

/// <summary>XML made from a template; the reporters' templates make WPF FlowDocument XAML.</summary>
public class XmlReportType : TextReportType
{
    internal new const string TypeName = "xml";
    public override string Name => TypeName;
}

/// <summary>
/// CSV made from a template, or, for a report without one, from data["rows"]: a list of rows (the
/// header first), each a list of cells.
/// </summary>
public class CsvReportType : TextReportType
{
    internal new const string TypeName = "csv";
    public override string Name => TypeName;

    public override Task WriteAsync(string? template, IDictionary<string, object> data, Stream output)
        => template != null ? base.WriteAsync(template, data, output) : WriteRowsAsync(data, output);

    private static async Task WriteRowsAsync(IDictionary<string, object> data, Stream output)
    {
        var text = new StringBuilder();
        foreach (IEnumerable row in (IEnumerable)data["rows"])
            text.Append(string.Join(",", row.Cast<object?>().Select(Cell))).Append("\r\n");
        await output.WriteAsync(new UTF8Encoding(false).GetBytes(text.ToString()));
    }

    private static string Cell(object? value)
    {
        var text = value switch
        {
            null => "",
            DateTime d => d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString() ?? ""
        };
        return text.IndexOfAny([',', '"', '\r', '\n']) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
    }
}
