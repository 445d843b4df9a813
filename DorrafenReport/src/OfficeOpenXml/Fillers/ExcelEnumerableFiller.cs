/*
 * Fills the first worksheet of an XLSX package, opened from the template or made new, with
 * data["rows"], one sheet row per row from A1, and reports success as a bool instead of throwing.
 */
using System.Collections;
using OfficeOpenXml;

namespace Dorrafen.Report.OfficeOpenXml.Fillers;

/// <summary>Writes data["rows"] (the header row first) into the one sheet of an XLSX workbook.</summary>
public class ExcelEnumerableFiller
{
    public Task<bool> FillAsync(Stream? template, IDictionary<string, object> data, Stream output)
    {
        try
        {
            using var package = template == null ? new ExcelPackage() : new ExcelPackage(template);
            // A new package has no sheets, so one named Sheet1 is added.
            var sheet = package.Workbook.Worksheets.FirstOrDefault() ?? package.Workbook.Worksheets.Add("Sheet1");
            var r = 1;
            foreach (IEnumerable row in (IEnumerable)data["rows"])
            {
                var c = 1;
                foreach (var value in row)
                {
                    var cell = sheet.Cells[r, c++];
                    cell.Value = value;
                    // A time of exactly midnight shows as a date alone; any other time adds hours,
                    // minutes and seconds.
                    if (value is DateTime d)
                        cell.Style.Numberformat.Format = d.TimeOfDay == TimeSpan.Zero ? "yyyy-mm-dd" : "yyyy-mm-dd hh:mm:ss";
                }
                r++;
            }
            package.SaveAs(output);
            return Task.FromResult(true);
        }
        catch (Exception)
        {
            // Any failure, such as a missing "rows" key, ends here with false and nothing logged.
            return Task.FromResult(false);
        }
    }
}
