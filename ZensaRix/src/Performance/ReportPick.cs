/*
 * Exports picking performance and weigh-in results to report files. Each export builds a header
 * list of strings and then one object array per record, aligned to that header, and stores them
 * all under the "rows" key of a dictionary. A filler writes that dictionary to a new file at the
 * path from PrepareOutputFilePath. The method returns the path when the filler reports success,
 * and null otherwise. ReportNames gives the report choices, and CsvPickerTotals turns the chosen
 * name into a set of columns.
 */
using Dorrafen;
using Dorrafen.Report.Fillers;
using Dorrafen.Report.OfficeOpenXml.Fillers;
using Dorrafen.Report.Wpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Yummy;
using Yummy.Agronomy;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.List;
using Yummy.Performance;
using Yummy.Picking;

namespace ZensaRix.Performance {
    //- Reporting of performance records
    public class ReportPick {
        /// <summary>
        /// CsvPickerTotals checks reportName against these strings. Any other name, including
        /// History, gets no Kgs, container or pay columns.
        /// </summary>
        public const string ReportKgsContainers = "Kgs & Containers";
        public const string ReportKgsContainersPay = "Kgs & Containers & Pay";
        public const string ReportContainers = "Containers";
        public const string ReportKgs = "Kgs";
        public const string ReportHistory = "History";
        public static string[] ReportNames = { ReportKgsContainers, ReportKgsContainersPay, ReportContainers, ReportKgs, ReportHistory };


        /// <summary>
        /// Writes one row per performance record. The unit columns and the pay columns depend on
        /// reportName.
        /// </summary>
        public static async Task<string?> CsvPickerTotals(IEnumerable<PerfWorkerPay> allresults
            , string reportName, int? contractorId
            , string? preferredFilename, string? outputFolder) {
            // A null contractorId keeps every result. Otherwise only records whose
            // Perf.ContractorId matches are kept.
            var results = allresults.Where(a => contractorId == null ? true : a.Perf.ContractorId == contractorId);

            var hasKgs = new [] { ReportKgs, ReportKgsContainers, ReportKgsContainersPay }.Contains(reportName);
            var hasContainers = new [] { ReportContainers, ReportKgsContainers, ReportKgsContainersPay }.Contains(reportName);
            var hasPay = (ReportKgsContainersPay == reportName);
            // When both Kgs and containers are shown, the container cell sits one column after the
            // Kgs cell. Otherwise it sits at offset 0.
            var extraContainers = (hasKgs & hasContainers) ? 1 : 0;
            // The Pay and $/hr columns push Contractor two places to the right.
            var extraPay = hasPay ? 2 : 0;

            // Unit names come from the filtered results, in first-seen order. The header and every
            // row walk this same array, so the columns line up.
            var unitNames = results.SelectMany(a => a.Perf.WorkUnits.Select(b => b.UnitName)).Distinct().ToArray();
            var filler = new CsvFiller();
            Dictionary<string, object> newdatasource = new();
            List<object> rows = new();

            List<string> row0 = new();
            row0.Add("WorkDate");
            row0.Add("Id");
            row0.Add("Name");
            foreach (var unitName in unitNames) {
                if (hasKgs) row0.Add(unitName + " Kgs");
                // Container names are taken from allresults, not from the contractor-filtered set.
                if (hasContainers) row0.Add(UnitContainerName(unitName, allresults));
            }
            row0.AddRange(new[] { "ClockHrs", "Lunch", "WorkHrs", "RubbishRatio", "Warnings" });
            if (hasPay) row0.AddRange(new[] { "Pay", "$/hr" });
            row0.Add("Contractor");
            rows.Add(row0);

            // Columns 0 to 2 hold WorkDate, Id and Name.
            var baseColumn = 3;
            // Each unit takes one column for Kgs and one for containers, each only when shown. For
            // example, 3 units with both give 3 + 3*2 = 9, so ClockHrs sits at index 9.
            var totalColumn = baseColumn + (unitNames.Length * ((hasKgs ? 1 : 0) + (hasContainers ? 1 : 0)));
            foreach(var item in results) {
                int colnum = 0;
                // The array is sized to the header. Any cell left unset stays null.
                var rowArray = new object[row0.Count];
                // A null start time gives an empty date cell.
                rowArray[0] = item.Perf.GetStartTime()?.ToString("yyyy-MM-dd");
                rowArray[1] = item.Perf.EmployeeId;
                rowArray[2] = item.Perf.EmployeeName;
                foreach (var unitName in unitNames) {
                    // Each Perf must be a PerfPicker, or the cast throws InvalidCastException.
                    var kgs = ((PerfPicker)item.Perf).Kgs;
                    var outers = ((PerfPicker)item.Perf).OuterCount;
                    var inners = ((PerfPicker)item.Perf).InnerCount;
                    // Inner pay uses the inner count. Any other value, including the default when
                    // no work unit has this name, uses the outer count.
                    var paytype = ((PerfPicker)item.Perf).WorkUnits.Where(a => a.UnitName == unitName).Select(a => a.PayBy).FirstOrDefault();
                    if (hasKgs) rowArray[baseColumn + colnum + 0] = Math.Round(kgs, 2);
                    if (hasContainers) rowArray[baseColumn + colnum + extraContainers] = paytype == (int)WorkerPayType.Inner ? inners : outers;
                    // The step per unit is 2 when both columns show and 1 otherwise. With both
                    // shown, unit 0 fills columns 3 and 4 and unit 1 fills columns 5 and 6.
                    colnum += extraContainers + 1;
                }
                rowArray[totalColumn + 0] = Math.Round(item.Perf.HoursClocked, 2);
                rowArray[totalColumn + 1] = Math.Round(item.Perf.LunchTime, 2);
                rowArray[totalColumn + 2] = Math.Round(item.Perf.HoursWorked, 2);
                // A null RubbishRatio is written as 0.
                rowArray[totalColumn + 3] = Math.Round(((PerfPicker)item.Perf).RubbishRatio ?? 0, 2);
                rowArray[totalColumn + 4] = item.Perf.NumWarnings;
                if (hasPay) {
                    rowArray[totalColumn + 5] = Math.Round(item.Pay, 2);
                    // A null PayPerHour leaves the cell empty.
                    rowArray[totalColumn + 6] = (item.PayPerHour == null) ? null : Math.Round(item.PayPerHour.Value, 2);
                }
                // Contractor lands at totalColumn+5 without pay and at totalColumn+7 with pay,
                // which matches the header.
                rowArray[totalColumn + 5 + extraPay] = item.Perf.EmployerName;
                rows.Add(rowArray);
            }
            newdatasource.Add("rows", rows);

            var filepath = WpfReportingService.PrepareOutputFilePath(preferredFilename, outputFolder, null);
            // FileMode.Create replaces any existing file at this path.
            var stream = new FileStream(filepath, FileMode.Create);
            var ret = await filler.FillAsync(null, newdatasource, stream);
            stream.Flush();
            stream.Close();
            return ret ? filepath : null;
        }

        /// <summary>
        /// Matches by exact name and returns the paybyId of the first match. When nothing matches,
        /// it returns Outer.
        /// </summary>
        public static int PayBy(string unitName, (int paybyId, string name, string shortname, string measure)[] paybys) {
            var a = paybys.Where(a => a.name == unitName);
            if (a.Count() == 0) return (int)WorkerPayType.Outer;
            return a.Select(a => a.paybyId).First();
        }

        /// <summary>
        /// Builds a container header for a unit. It uses the first work unit with this name across
        /// all results, and the pay variant whose PayById equals that unit's PayBy. Without such a
        /// variant it falls back to "punnet" for Inner and "tray" for everything else. There are
        /// three cases, using "tray" as the container: "strawberry tray" ends with it and is
        /// pluralised as is, a name containing it is returned unchanged, and "strawberry" becomes
        /// Pluralise("strawberry tray").
        /// </summary>
        public static string UnitContainerName(string unitName, IEnumerable<PerfWorkerPay> allresults) {
            var unit = allresults.Select(p => (PerfPicker)p.Perf).SelectMany(pp => pp.WorkUnits).Where(a => a.UnitName == unitName).FirstOrDefault();
            string container;
            if (unit.PayBy == (int)WorkerPayType.Inner) {
                container = unit.PayVariants.FirstOrDefault(a => a.PayById == unit.PayBy)?.Name ?? "punnet";
            } else {
                container = unit.PayVariants.FirstOrDefault(a => a.PayById == unit.PayBy)?.Name ?? "tray";
            }
            if (unitName.EndsWith(container)) return PunnetType.Pluralise(unitName);
            if (unitName.Contains(container)) return unitName; // "leat punnets" contains "punnets"
            return PunnetType.Pluralise(unitName + " " + container);
        }

        /// <summary>
        /// Writes a header row built from the container names. The column for the pluralised inner
        /// container appears only when innerContainerName is not null.
        /// </summary>
        public static async Task<string?> CSVFullDetails(IEnumerable<PerfWorkerPay> results, IEnumerable<EmployeeSummary> employees, IEnumerable<Field> fields, IEnumerable<Contractor> allcontractors
        , string outerContainerName, string? innerContainerName, string? preferredFilename, string? outputFolder) {
            var filler = new CsvFiller();
            Dictionary<string, object> newdatasource = new();
            List<object> rows = new();

            List<string> row0 = new() { "Date", "Time", "Field", "Station", "ID", "Name",
                ReportKgs, PunnetType.Pluralise(outerContainerName), outerContainerName + "NetAvg" };
            if (innerContainerName != null) row0.Add(PunnetType.Pluralise(innerContainerName));
            row0.AddRange(new[] { "IsRubbish", "Employer", outerContainerName + " numbers" });
            rows.Add(row0);

            newdatasource.Add("rows", rows);

            var filepath = WpfReportingService.PrepareOutputFilePath(preferredFilename, outputFolder, null);
            var stream = new FileStream(filepath, FileMode.Create);
            var ret = await filler.FillAsync(null, newdatasource, stream);
            stream.Flush();
            stream.Close();
            return ret ? filepath : null;
        }

        /// <summary>
        /// Writes one row per tray for each weigh-in, repeating the weigh-in's fields on every tray
        /// row. A weigh-in with no trays adds no rows.
        /// </summary>
        public static async Task<string?> CSVFullDataTrays(IEnumerable<PickingWeighInStats> results, IEnumerable<EmployeeSummary> employees, IEnumerable<Contractor> allcontractors, string? preferredFilename, string? outputFolder) {
            var filler = new ExcelEnumerableFiller();
            Dictionary<string, object> newdatasource = new();
            List<object> rows = new();

            List<string> row0 = new() { "Date", "Time", "Field", "Station", "ID", "Name",
                "Gross Weight", "TrayNetAvg", "IsRubbish", "Tray"};
            rows.Add(row0);

            foreach (var item in results) {
                // A weigh-in whose EmployeeId matches no summary gets an empty Name cell.
                var emp = employees.FirstOrDefault(a => a.EmployeeId == item.EmployeeId);
                foreach (var tray in item.GetTrays()) {
                    var newrow = new object[row0.Count];
                    newrow[0] = item.WeighedAt.ToString("yyyy-MM-dd");
                    newrow[1] = item.WeighedAt.ToString("HH:mm:ss");
                    newrow[2] = item.FieldNumber;
                    newrow[3] = item.StationName;
                    newrow[4] = item.EmployeeId;
                    newrow[5] = emp?.DisplayName;
                    newrow[6] = item.GrossWeight;
                    // Net average is rounded to three decimals, while the picker totals use two.
                    newrow[7] = Math.Round(item.TrayNetWeightAvg, 3);
                    newrow[8] = item.IsRubbish ? "Rubbish" : "";
                    newrow[9] = tray;
                    rows.Add(newrow);
                }
            }

            newdatasource.Add("rows", rows);

            var filepath = WpfReportingService.PrepareOutputFilePath(preferredFilename, outputFolder, null);
            // The file is created before filling. On failure the method returns null and the file
            // stays on disk.
            var stream = new FileStream(filepath, FileMode.Create);
            var ret = await filler.FillAsync(null, newdatasource, stream);
            stream.Flush();
            stream.Close();
            return ret ? filepath : null;
        }

    }
}
