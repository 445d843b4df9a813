/*
 * Two static CSV exporters. Each builds a list of rows with the header row first, puts it under
 * the "rows" key of a dictionary and hands it to CsvFiller without a template, writing to a path
 * prepared by WpfReportingService. MyobExportCSV writes a fixed five-column layout, with one row
 * per item. WorkDetailToColumnsCSV builds its columns from the data: an optional column appears
 * only when some result has that value, and each distinct unit, measure and rate combination gets
 * its own column. Both return the output path when the filler reports success, and null otherwise.
 */
using System.IO;
using System;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.List;
using Yummy.Work;
using Dorrafen.Report.Fillers;
using System.Collections.Generic;
using Dorrafen.Report.Wpf;
using System.Linq;

namespace ZensaRix.Work.WorkReports
{
    public class ReportWork
    {
        /// <summary>
        /// Exports the Reports into a dump file for myob timesheet import
        /// </summary>
        /// <param name="results">list of results</param>
        /// <returns>path to the Export</returns>
        public static async Task<string?> MyobExportCSV(IEnumerable<MyobReportItem> results, string preferredFilename, string outputFolder)
        {
            var filler = new CsvFiller();
            var data = new Dictionary<string, dynamic>();

            var rows = new List<dynamic>();
            var headers = new List<string>();
            // The header row goes in first, and its count sets the length of each data row array
            // below.
            headers.AddRange(["Date", "Employee Card ID", "Payroll category", "Units", "Job"]);
            rows.Add(headers);

            foreach (var result in results)
            {
                dynamic[] rowItems = new dynamic[headers.Count];
                // Dates are written day first, with a four-digit year.
                rowItems[0] = result.Date.ToString("dd/MM/yyyy");
                rowItems[1] = result.EmployeeId;
                rowItems[2] = result.PayrollCategory;
                rowItems[3] = result.Units;
                rowItems[4] = result.Job;

                rows.Add(rowItems);
            }

            data.Add("rows", rows);

            var outputFilePath = WpfReportingService.PrepareOutputFilePath(preferredFilename, outputFolder);

            // FileMode.Create replaces any existing file at the prepared path.
            var output = new FileStream(outputFilePath, FileMode.Create);
            var success = await filler.FillAsync(template: null, data, output);
			output.Flush();
			output.Close();

			return success ? outputFilePath : null;
        }

        public static async Task<string?> WorkDetailToColumnsCSV(IEnumerable<WorkDetails> results, IEnumerable<Location> locations, IEnumerable<EmployeeSummary> employees, IEnumerable<TimesheetActivity> activities, IEnumerable<Contractor> contractors, string preferredFilename, string outputFolder)
        {
            var filler = new CsvFiller();
            var data = new Dictionary<string, dynamic>();

            var rows = new List<dynamic>();
            var headers = new List<string>();
            // Each flag covers all results. For example, if no result has a LocationId, the
            // Location column is left out of the header and out of every row.
            bool anyDiv = results.Any(a => a.DivisionCode != null);
            bool anyLoc = results.Any(a => a.LocationId.HasValue);
            bool anyAct = results.Any(a => a.ActivityId > 0);
            bool anyEmp = results.Any(a => a.EmployeeId > 0);
            // When any unit has a rate, the columns for units without a rate get a "$?" suffix so
            // they stand apart from the priced columns.
            bool doRates = results.SelectMany(a => a.Units).Any(a => a.Rate.HasValue);
            bool anyHours = results.Any(a => a.Hours > 0);

            // Distinct works on the whole tuple, so one unit and measure at two rates gives two
            // columns. The query is deferred and runs again for the header and for each row;
            // header and cells line up as long as results yields the same sequence each time.
            var unitRateLists = results.SelectMany(a => a.Units)
            .Select(a => (a.UnitName, a.UnitMeasure, a.Rate))
            .Distinct();

            // The name is the unit type, then the pluralised category in parentheses, then the
            // rate in the current culture's currency format. A null rate gets "$?" only when
            // doRates is true.
            Func<(string UnitType, string Category, decimal? Rate), string> getColumnName = a =>
            {
                return a.Rate switch
                {
                    null => doRates ? $"{a.UnitType} ({PunnetType.Pluralise(a.Category)}) $?"
                                    : $"{a.UnitType} ({PunnetType.Pluralise(a.Category)})",
                    _ => $"{a.UnitType} ({PunnetType.Pluralise(a.Category)}) {a.Rate:C}",
                };
            };

            // Returns the Units of the first entry whose type, category and rate all match the
            // column key, or 0 when none do. A row therefore shows 0 for combinations it lacks,
            // and a second matching entry is not added.
            Func <(string UnitType, string Category, decimal Units, decimal? Rate)[], 
                (string UnitType, string Category, decimal? Rate), decimal> getUnits = (units, k) => {
                return units.Any(u => (u.UnitType == k.UnitType && u.Category == k.Category) && u.Rate == k.Rate)
                    ? units.First(u => (u.UnitType == k.UnitType && u.Category == k.Category) && u.Rate == k.Rate).Units
                    : 0;
                };

            // The header order must match the order in which each row's cells are added below,
            // under the same flags: Date, Division, Location, Employee ID, Employee Name,
            // Activity, the unit columns, Hours, Employer.
            headers.Add("Date");
            if (anyDiv) headers.Add("Division");
            if (anyLoc) headers.Add("Location");
            if (anyEmp) headers.Add("Employee ID");
            if (anyEmp) headers.Add("Employee Name");
            if (anyAct) headers.Add("Activity");

            foreach(var unit in unitRateLists)
            {
                headers.Add(getColumnName(unit));
            }
            
            if (anyHours) headers.Add("Hours");
            if (anyEmp) headers.Add("Employer");

            rows.Add(headers);

            foreach(var result in results)
            {
                // Null when the employee is not in the list; the name and employer cells are then
                // empty.
                var emp = employees.FirstOrDefault(a => a.EmployeeId == result.EmployeeId);
                var rowList = new List<dynamic>();
                rowList.Add(result.WorkDate.ToString("dd/MM/yyyy"));
                if (anyDiv) rowList.Add(result.DivisionCode);
                // The name is null when the result has no location or its id is not in the list.
                if (anyLoc) rowList.Add(locations.FirstOrDefault(l => l.Id == result.LocationId)?.LocationName);
                if (anyEmp) rowList.Add(result.EmployeeId);
                if (anyEmp) rowList.Add(emp?.DisplayName);
                if (anyAct) rowList.Add(activities.FirstOrDefault(a => a.Id == result.ActivityId)?.Description);

                foreach(var unit in unitRateLists)
                {
                    rowList.Add(getUnits(result.Units, unit));
                }

                // Hours are rounded to three decimal places.
                if (anyHours) rowList.Add(Math.Round(result.Hours, 3));
                // The employer is the contractor whose Id equals the employee's ContractorId. It
                // is null when the employee or the contractor is not found.
                if (anyEmp) rowList.Add(contractors.FirstOrDefault(a => a.Id == emp?.ContractorId)?.ContractorName);

                rows.Add(rowList);
            }
            data.Add("rows", rows);

            var outputFilePath = WpfReportingService.PrepareOutputFilePath(preferredFilename, outputFolder);

            // Same write sequence as MyobExportCSV.
            var output = new FileStream(outputFilePath, FileMode.Create);
            var success = await filler.FillAsync(template: null, data, output);
			output.Flush();
			output.Close();

			return success ? outputFilePath : null;
        }
    }
}
