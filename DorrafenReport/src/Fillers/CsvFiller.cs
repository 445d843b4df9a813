using Dorrafen.Report.ReportTypes;

namespace Dorrafen.Report.Fillers;

/// <summary>Writes data["rows"] (the header row first) as CSV, or renders the template when one is given.</summary>
public class CsvFiller
{
    public async Task<bool> FillAsync(Stream? template, IDictionary<string, object> data, Stream output)
    {
        try
        {
            var text = template == null ? null : await new StreamReader(template).ReadToEndAsync();
            await new CsvReportType().WriteAsync(text, data, output);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
