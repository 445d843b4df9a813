/*
 * Writes picking results to report files and returns the written path, or null when the filler
 * reports failure. CsvPickerTotals builds one row per work-day result, with a kgs column, a
 * container column or both for each distinct unit, depending on the report name, followed by
 * hours, warnings, optional pay and contractor. PayBy and UnitContainerName use the paybys table
 * to find each unit's pay mode and container header. CSVFullDetails writes one row per weigh-in
 * with its tray values appended, and CSVFullDataTrays writes one row per tray. Each method builds
 * a header row and data rows under the "rows" key, then streams them through a filler into a newly
 * created file.
 */
using Dorrafen.Report.Fillers;
using Dorrafen.Report.OfficeOpenXml;
using Dorrafen.Report.OfficeOpenXml.Fillers;
using Dorrafen.Report.Wpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Agronomy;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.List;
using Yummy.Performance;
using Yummy.Picking;

namespace ZensaRix.Performance
{
    public class ReportPicking
    {
        /// <summary>
        /// Constants are compile-time values, so this array gets them even though it is declared
        /// before them.
        /// </summary>
        public static string[] ReportNames = new[] {  ReportKgsContainers, ReportKgsContainersPay, ReportContainers, ReportKgs, ReportHistory };
        public const string ReportKgsContainers = "Kgs & Containers";
        public const string ReportKgsContainersPay = "Kgs & Containers & Pay";
        public const string ReportContainers = "Containers";
        public const string ReportKgs = "Kgs";
        public const string ReportHistory = "History";


        public static async Task<string> CsvPickerTotals(
            IEnumerable<PerfPickerPayUnits> allresults,
            string reportName
            , int? contractorId, (int payBy, string unitTypeName, string pluralName, string descriptionName)[] paybys
            , string preferredFilename,
            string outputFolder)

        {
            // A null contractorId keeps every result; otherwise only picks with that contractor
            // remain.
            var results = allresults.Where(a => { return contractorId.HasValue ? a.Pick.ContractorId == contractorId : true; });
            // History is in none of these lists, so it gets no unit columns and no pay columns.
            var showKgs = new[] { ReportKgs, ReportKgsContainers, ReportKgsContainersPay }.Contains(reportName);
            var showContainers = new[] { ReportContainers, ReportKgsContainers, ReportKgsContainersPay }.Contains(reportName);
            var showPay = ReportKgsContainersPay == reportName;
            // This is the offset of a unit's container column from its kgs column: 1 when both are
            // shown, and 0 when containers fill the unit's only column.
            var containerColCount = showKgs && showContainers ? 1 : 0;
            var payColCount = showPay ? 2 : 0;
            // The distinct unit names across the filtered picks set the order of the unit columns
            // for the header and for every row.
            var uniqueunits = results.SelectMany(a => a.Pick.PickUnits.Select(a => a.Item1)).Distinct().ToArray();

            var filler = new CsvFiller();
            var datatorow = new Dictionary<string, object>();
            var rows = new List<object>();
            var hdr1 = new List<string>();
            hdr1.Add("WorkDate");
            hdr1.Add("Id");
            hdr1.Add("Name");
            foreach (var unitName in uniqueunits)
            {
                if (showKgs) hdr1.Add(unitName + " Kgs");
                if (showContainers) hdr1.Add(UnitContainerName(unitName, paybys));
            }
            hdr1.AddRange(new[] { "ClockHrs", "Lunch", "WorkHrs", "RubbishRatio", "Warnings" });
            if (showPay) hdr1.AddRange(new[] { "Pay", "$/hr" });
            hdr1.Add("Contractor");
            rows.Add(hdr1);
            // Despite its name this is a column index: the first unit column, just after WorkDate,
            // Id and Name.
            var row= 3;
            // Each unit takes one column for kgs and one for containers, each only when shown. For
            // example, with 2 units and both shown, workcol = 3 + 2*2 = 7, so ClockHrs is column
            // 7.
            var workcol = row + (uniqueunits.Length) * ((showKgs ? 1 : 0) + (showContainers ? 1 : 0));
            foreach (var res in results)
            {
                // col moves forward by the width of one unit block, which is 2 when kgs and
                // containers are both shown and 1 otherwise.
                var col = 0;
                var tarray = new object[hdr1.Count];
                tarray[0] = res.WorkDate.ToString("yyyy-MM-dd");
                tarray[1] = res.Pick.EmployeeId;
                tarray[2] = res.Pick.EmployeeName;
                foreach (var unitName in uniqueunits)
                {
                    // A unit name can appear in several entries, so the values are summed per
                    // unit; the Item2 sum goes to the kgs column.
                    var unitsum = res.Pick.PickUnits.Where(a => a.Item1 == unitName).Select(b => b.Item2).Sum();
                    var ctunitsum = res.Pick.PickUnits.Where(a => a.Item1 == unitName).Select(b => b.Item4).Sum();
                    var ptunitsum = res.Pick.PickUnits.Where(a => a.Item1 == unitName).Select(b => b.Item5).Sum();
                    if (showKgs) tarray[row + col] = Math.Round(unitsum, 2);
                    // Punnet-paid units report the Item5 sum and all others the Item4 sum; a unit
                    // with no paybys entry counts as Tray.
                    if (showContainers) tarray[(row + col + containerColCount)] = PayBy(unitName,paybys) == (int)ContainerPayBy.Punnets ? ptunitsum: ctunitsum;
                    col += containerColCount + 1;
                }
                // Continuing the two-unit example, ClockHrs to Warnings fill columns 7 to 11, Pay
                // and $/hr fill 12 and 13, and Contractor fills 14, matching the 15 header
                // entries.
                tarray[workcol] = Math.Round(res.HoursClocked, 2);
                tarray[workcol + 1] = Math.Round(res.LunchTime, 2);
                tarray[workcol + 2] = Math.Round(res.Pick.HoursPicking, 2);
                tarray[workcol + 3] = Math.Round(res.Pick.RubbishRatio, 2);
                tarray[workcol + 4] = res.Pick.NumWarnings;
                if (showPay)//add pays
                {
                    // payColCount is 2 here, so these cells are workcol + 5 and workcol + 6; a
                    // null Pay or PayPerHour leaves an empty decimal? cell rather than zero.
                    tarray[workcol + 5 + payColCount - 2] = res.Pay == null ? new decimal?() : Math.Round(res.Pay.Value, 2);
                    tarray[workcol + 5 + payColCount - 1] = res.PayPerHour == null ? new decimal?() : Math.Round(res.PayPerHour.Value, 2);
                }
                // Without pay this lands at workcol + 5, right after Warnings.
                tarray[(workcol + 5 + payColCount)] = res.Pick.ContractorName;
                rows.Add(tarray);
            }
            datatorow.Add("rows", rows);

            var outputFilename = WpfReportingService.PrepareOutputFilePath(preferredFilename, outputFolder);
            // FileMode.Create overwrites any existing file at the prepared path.
            FileStream output = new FileStream(outputFilename, FileMode.Create);
            var ok = await filler.FillAsync(null, datatorow, output);
            output.Flush();
            output.Close();
            // A false result from the filler returns null instead of the path, although the file
            // has already been created.
            return ok ? outputFilename : null;
        }

        public static int PayBy(string unitName, (int payBy, string unitTypeName, string pluralName, string descriptionName)[] paybys)
        {
            // Only the first entry with this unit name counts, so later duplicates are ignored; a
            // unit with no entry is treated as tray-paid.
            var unitContainer = paybys.Where(a => a.unitTypeName == unitName);
            if (unitContainer.Count() == 0) return (int)ContainerPayBy.Tray;
            return unitContainer.Select(a => a.payBy).First();
        }

        public static string UnitContainerName(string unitName, (int payBy, string unitTypeName, string pluralName, string descriptionName)[] paybys)
        {
            var paidByPunnets = PayBy(unitName, paybys) == (int)ContainerPayBy.Punnets;
            // Punnet-paid units take the entry's descriptionName and other units its pluralName;
            // with no entry, the word falls back to "punnet" or "tray" according to the same pay
            // mode.
            var itemToName = paybys.Any(a => a.unitTypeName == unitName) ? paybys.Where(a => a.unitTypeName == unitName).Select(b => paidByPunnets ? b.descriptionName : b.pluralName).First() : (paidByPunnets ? "punnet" : "tray");

            // Example: for unit "Blueberry" with the word "tray", neither test matches and the
            // header is Pluralise of "Blueberry tray"; for "Blueberry tray" the first test matches
            // and only the unit name is pluralised; if the word appears mid-name, the name is kept
            // unchanged.
            if (unitName.EndsWith(itemToName))
                return PunnetType.Pluralise(unitName);
            else if (unitName.Contains(itemToName))
                return unitName;
            else return PunnetType.Pluralise(unitName + " " + itemToName);
        }

        public static async Task<string> CSVFullDetails(
            IEnumerable<PickingWeighInStats> results, IEnumerable<EmployeeSummary> employees,
            IEnumerable<Field> fields,
            IEnumerable<Contractor> allcontractors,
            string outerContainerName, string innerContainerName,
            string preferredFilename,
            string outputFolder)
        {
            var filler = new CsvFiller();
            var datatorow = new Dictionary<string, object>();
            var rows = new List<object>();
            var hdr1 = new List<string>();
            // The container headers take the caller's container names, pluralised for the count
            // columns.
            hdr1.AddRange(new[] { "Date", "Time", "Field", "Station", "ID", "Name", "Gross", "Net", PunnetType.Pluralise(outerContainerName), outerContainerName+"NetAvg" });
            // The inner-count column appears only when an inner container name is given, and each
            // row adds its cell under the same condition so the columns stay aligned.
            if (innerContainerName != null) hdr1.Add(PunnetType.Pluralise(innerContainerName));
            hdr1.AddRange(new[] { "IsRubbish", "Employer", outerContainerName+" numbers" });

            rows.Add(hdr1);
            foreach (var res in results)
            {
                // Employees and contractors are found by a linear scan for each weigh-in; an
                // unknown employee gives a null name, contractor and recruiter.
                var emp = employees.FirstOrDefault(a => a.EmployeeId == res.EmployeeId);
                var empcontractor = allcontractors.FirstOrDefault(a => a.Id == emp?.ContractorId)?.ContractorName;
                var emprecruiter = allcontractors.FirstOrDefault(a => a.Id == emp?.RecruiterId)?.ContractorName;
                var tarray = new List<object>();
                tarray.Add(res.WeighedAt.ToString("yyyy-MM-dd"));
                tarray.Add(res.WeighedAt.ToString("HH:mm:ss"));
                tarray.Add(Field.GetDisplayName(res.FieldNumber, fields));
                tarray.Add(res.StationName);
                tarray.Add(res.EmployeeId);
                tarray.Add(emp?.DisplayName);
                tarray.Add(Math.Round(res.GrossWeight, 2));
                tarray.Add(Math.Round(res.NetWeight, 2));
                tarray.Add(res.ContainerCount);
                tarray.Add(Math.Round(res.TrayNetWeightAvg, 2));
                if (innerContainerName != null) { tarray.Add(res.InnerCount); }
                tarray.Add(res.IsRubbish ? "Rubbish" : "");
                tarray.Add(EmployeeSummary.GetEmployerName(empcontractor,emprecruiter));
                // Tray values are appended after the fixed columns under the single "numbers"
                // header, so row length varies with the tray count.
                foreach (var itTray in res.GetTrays()) tarray.Add(itTray);
                rows.Add(tarray);
            }
            datatorow.Add("rows", rows);

            var outputFilename = WpfReportingService.PrepareOutputFilePath(preferredFilename, outputFolder);
            FileStream output = new FileStream(outputFilename, FileMode.Create);
            var ok = await filler.FillAsync(null, datatorow, output);
            output.Flush();
            output.Close();
            return ok ? outputFilename : null;
        }

        public static async Task<string> CSVFullDataTrays(
    IEnumerable<PickingWeighInStats> results, IEnumerable<EmployeeSummary> employees,
    IEnumerable<Contractor> allcontractors,
            string preferredFilename,
            string outputFolder)
        {
            // This method uses ExcelEnumerableFiller, while the other two use CsvFiller.
            var filler = new ExcelEnumerableFiller();
            var datatorow = new Dictionary<string, object>();
            var rows = new List<object>();
            var hdr1 = new List<string>();
            hdr1.AddRange(new[] { "Date", "Time", "Field", "Station", "ID", "Name", "Gross Weight", "TrayNetAvg", "IsRubbish" ,"Tray" });
            rows.Add(hdr1);
            foreach (var res in results)
            {
                var emp = employees.FirstOrDefault(a => a.EmployeeId == res.EmployeeId);
                // One row is written per tray, repeating the weigh-in's details; a weigh-in with
                // no trays produces no row.
                foreach (var itTray in res.GetTrays())
                {
                    var tarray = new object[hdr1.Count];
                    tarray[0] = res.WeighedAt.ToString("yyyy-MM-dd");
                    tarray[1] = res.WeighedAt.ToString("HH:mm:ss");
                    // Here the raw field number is written, not the display name used by
                    // CSVFullDetails; gross weight is not rounded and the tray average keeps 3
                    // decimals.
                    tarray[2] = res.FieldNumber;
                    tarray[3] = res.StationName;
                    tarray[4] = res.EmployeeId;
                    tarray[5] = emp?.DisplayName;
                    tarray[6] = res.GrossWeight;
                    tarray[7] = Math.Round(res.TrayNetWeightAvg, 3);
                    tarray[8] = res.IsRubbish ? "Rubbish" : "";
                    tarray[9] = itTray;
                    rows.Add(tarray);
                }
            }
            datatorow.Add("rows", rows);
            
            var outputFilename = WpfReportingService.PrepareOutputFilePath(preferredFilename, outputFolder);
            FileStream output = new FileStream(outputFilename, FileMode.Create);
            var ok = await filler.FillAsync(null, datatorow, output);
            output.Flush();
            output.Close();
            return ok ? outputFilename : null;
        }
    }
}
