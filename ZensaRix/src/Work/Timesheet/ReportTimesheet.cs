/*
 * Exports timesheet records to a spreadsheet file. A header row and one value row per record are
 * collected into a list and passed as the "rows" parameter to an ExcelEnumerableFiller. The filler
 * writes into a newly created file, and the method returns that file's path on success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Dorrafen.Report;
using Dorrafen.Report.OfficeOpenXml.Fillers;
using Dorrafen.Report.Wpf;
using Yummy.Work;

namespace ZensaRix.Work.Timesheet
{
	public class ReportTimesheet
	{
		public static async Task<string> ExportTimesheet(IEnumerable<TimesheetRecordVM> results, string preferredFilename, string outputFolder)
		{
			var filler = new ExcelEnumerableFiller();
			var parameters = new Dictionary<string, object>();

			var rows = new List<object>();

			var headerCol = new List<string>();
			headerCol.AddRange(new[]{ "Date", "Id", "Name", "Start", "Finish", "Lunch", "Hours",
				"Activity", "Contractor", "Station", "Location", "Division", "Work type" });

			rows.Add(headerCol);
			foreach (var a in results)
			{
				var col = new object[headerCol.Count];
				// The date comes from StartTime, or from FinishTime when there is no start; it
				// stays null when both are missing.
				col[0] = (a.StartTime ?? a.FinishTime)?.Date;
				col[1] = a.EmployeeId;
				col[2] = a.EmployeeName;
				col[3] = a.StartTime;
				col[4] = a.FinishTime;
				col[5] = a.LunchTime;
				col[6] = a.HoursWorked;
				col[7] = a.ActivityName;
				col[8] = a.ContractorName;
				col[9] = a.Station;
				col[10] = a.LocationName;
				col[11] = a.Activity?.DivisionCode;
				// A record flagged as both hourly and piecework is labelled hourly; a record
				// flagged as neither gets an empty cell.
				col[12] = a.IsHourly ? "hourly" :
					a.IsPiecework ? "piecework" : "";
				
				rows.Add(col);
			}
			parameters.Add("rows", rows);
			var output = WpfReportingService.PrepareOutputFilePath(preferredFilename, outputFolder);
			// FileMode.Create overwrites any existing file at the prepared path.
			FileStream fsOutput = new FileStream(output, FileMode.Create);
			var successCreate = await filler.FillAsync(null, parameters, fsOutput);
			fsOutput.Flush();
			fsOutput.Close();

			// Returns null instead of the path when the filler reports failure.
			return successCreate ? output : null;
		}
	}
}
