/*
 * Writes a single pay event, read through IStpPayEvent, to a CSV file named after the contractor
 * and the period end. The file holds an employer block and then a payee block. The employer block
 * has a header row, a value row and a gross-and-tax row. The payee block has a header row and one
 * row per payee, so the rows do not share one column layout. CreateService or Create supplies the
 * reporting service, and StpSpreadsheet gathers the rows, builds the file name and streams the
 * generated report to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dorrafen.Report;
using Dorrafen.Report.ReportTypes;
using Yummy.Contractors;
using Yummy.Logging;
using Yummy.Payroll.Stp;

namespace Yummy.Reporter.Payroll
{
    public class StpReporter
    {
        public const string REPORTNAME_StpSpreadsheet = "stprun_spreadsheet";
        private string outfolder;
        private readonly IReportingService reportingService;
        private readonly ILoggerFacade logger;

        public StpReporter(string outputFolder, IReportingService reportingService, ILoggerFacade logger)
        {
            outfolder = outputFolder;
            this.reportingService = reportingService;
            this.logger = logger;
        }

        /// <summary>
        /// Registers only the CSV report type and the one spreadsheet report bound to it.
        /// </summary>
        public static async Task<IReportingService> CreateService()
        {
            var csv = new CsvReportType();
            var reports = new List<ReportInfo>();
            reports.Add(new ReportInfo(REPORTNAME_StpSpreadsheet, csv.Name, "PassThrough"));
            return await ReportingService.CreateAssemblyEmbedded(new IReportType[] { csv }, Assembly.GetExecutingAssembly(), reports);
        }

        public static async Task<StpReporter> Create(string outputFolder, ILoggerFacade logger)
        {
            var reportingService = await CreateService();
            return new StpReporter(outputFolder, reportingService, logger);
        }

        /// <summary>
        /// Returns null without writing anything when there is no pay event; otherwise returns the
        /// path of the written file.
        /// </summary>
        public async Task<string?> StpSpreadsheet(Yummy.Contractors.Contractor contractor, IStpPayEvent? stp)
        {
            if (stp == null)
            {
                return null;
            }
            var dict = new Dictionary<string, object?>();
            // Both row arrays are built at this point; Concat only joins them, employer rows
            // first.
            var rows = GetEmployerRows(stp).Concat(GetEmployeeRows(stp));
            dict["rows"] = rows;

            DateTime? periodStart = stp.GetPeriodStart();
            DateTime? periodEnd = stp.GetPeriodEnd();
            var safeContractorName = FileTool.SafeFile(contractor.ContractorName.Replace(" ", ""));
            // Spaces are removed before SafeFile, then the result is cut to 10 characters, so a
            // 14-character name keeps its first 10. A null period end interpolates as nothing,
            // leaving the name, a space and .csv.
            if(safeContractorName.Length > 10)
            {
                safeContractorName = safeContractorName.Substring(0, 10);
            }
            //STP file name: The concatenation of "STP Payload ", the contractor name, " ", the period end ("yyMMdd") and ".csv".
            var path = FileTool.PrepareOutputFilePath($"STP Payload {safeContractorName} {periodEnd:yyMMdd}.csv", this.outfolder);
            using (var output = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                await this.reportingService.GenerateReportAsync(
                    REPORTNAME_StpSpreadsheet, dict, output, null, true
                );
            }
            return path;
        }

        /// <summary>
        /// Returns three rows. Each of the ten names in row1 matches the value at the same index in
        /// row2. Non-string values go through string interpolation, which formats with the current
        /// culture. The third row pairs labels with the event's gross and tax totals.
        /// </summary>
        private static List<string>[] GetEmployerRows(IStpPayEvent stp)
        {
            var row1 = new List<string>();
            row1.Add("BMSID");
            row1.Add("EmployerPeriodW1");
            row1.Add("EmployerPeriodW2");
            row1.Add("RunDateTimeStamp");
            row1.Add("IsFullFileReplacement");
            row1.Add("IsUpdate");
            row1.Add("OrgABN");
            row1.Add("OrgName");
            row1.Add("PayUpdateDate");
            row1.Add("PayrollTrxID");
            var row2 = new List<string>();
            row2.Add(stp.BMSID);
            row2.Add($"{stp.EmployerPeriodW1}");
            row2.Add($"{stp.EmployerPeriodW2}");
            row2.Add($"{stp.RunDateTimeStamp}");
            row2.Add($"{stp.IsFullFileReplacement}");
            row2.Add($"{stp.IsUpdate}");
            row2.Add(stp.OrgABN);
            row2.Add(stp.OrgName);
            row2.Add($"{stp.PayUpdateDate}");
            row2.Add(stp.PayrollTrxID);
            var row3 = new List<string>();
            row3.Add($"Gross:");
            row3.Add($"{stp.GetGrossPay()}");
            row3.Add($"Tax:");
            row3.Add($"{stp.GetTax()}");
            return [row1, row2, row3];
        }

        /// <summary>
        /// The header row is written once, then one row per payee in the order GetPayees returns
        /// them, with the nine values in header order.
        /// </summary>
        private static List<string>[] GetEmployeeRows(IStpPayEvent stp)
        {
            var result = new List<List<string>>();
            //headers
            var payees = stp.GetPayees();
            // First needs at least one payee; with none it throws before any row is built.
            var payee = payees.First();
            var headerRow = new List<string>();
            headerRow.Add("PayeePayrollID");
            headerRow.Add("PayeeFirstName");
            headerRow.Add("PayeeFamilyName");
            headerRow.Add("PayeeEmail");
            headerRow.Add("PayeeDateOfBirth");
            headerRow.Add("PayeeTFN");
            headerRow.Add("Gross");
            headerRow.Add("Tax");
            headerRow.Add("Tax type");
            result.Add(headerRow);
            //rows
            foreach(var a in payees)
            {
                var row = new List<string>();
                row.Add(a.PayeePayrollID);
                row.Add(a.PayeeFirstName);
                row.Add(a.PayeeFamilyName);
                row.Add(a.PayeeEmail);
                // Date of birth is written day first: day, month and four-digit year separated by
                // slashes.
                row.Add($"{a.PayeeDateOfBirth:dd/MM/yyyy}");
                row.Add(a.PayeeTFN);
                row.Add($"{a.GetGrossPay()}");
                row.Add($"{a.GetTax()}");
                // A missing tax type description becomes an empty cell rather than null.
                row.Add(a.GetTaxTypeDescription() ?? "");
                result.Add(row);
            }
            return result.ToArray();
        }
    }
}
