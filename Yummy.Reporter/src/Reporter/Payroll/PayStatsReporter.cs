/*
 * Turns a set of employee pay statistics into a CSV report with one row per employee. Pay items
 * are split by item type id. Items below 100 become per-activity wage columns, plus a catch-all
 * Other wage column for items with no activity id. Items at 100 or above become columns named by
 * item type. EmployeeStatsCSV builds these column lists once and lays out the header and every row
 * in that same column order. It then hands the rows to the reporting service built by
 * CreateService or Create.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dorrafen.Report;
using Dorrafen.Report.Ibex;
using Dorrafen.Report.ReportTypes;
using Yummy.Contractors;
using Yummy.Logging;
using Yummy.Payroll;

namespace Yummy.Reporter.Payroll
{
    public class PayStatsReporter
    {
        public const string REPORTNAME_EmployeePayStats = "Employee Pay Stats";
        private string outfolder;
        private readonly IReportingService reportingService;
        private readonly ILoggerFacade logger;

        public PayStatsReporter(string outputFolder, IReportingService reportingService, ILoggerFacade logger)
        {
            outfolder = outputFolder;
            this.reportingService = reportingService;
            this.logger = logger;
        }

        /// <summary>
        /// Registers an FO and a CSV report type with the executing assembly, and one report,
        /// Employee Pay Stats, bound to the CSV type by its name.
        /// </summary>
        public static async Task<IReportingService> CreateService()
        {
            var fo = new IbexFoReportType();
            var csv = new CsvReportType();
            var reports = new List<ReportInfo>();
            reports.Add(new ReportInfo(REPORTNAME_EmployeePayStats, csv.Name, "PassThrough"));
            return await ReportingService.CreateAssemblyEmbedded(new IReportType[] { fo, csv }, Assembly.GetExecutingAssembly(), reports);
        }

        /// <summary>
        /// Awaits CreateService and wraps the result, so callers need no service of their own.
        /// </summary>
        public static async Task<PayStatsReporter> Create(string outputFolder, ILoggerFacade logger)
        {
            var reportingService = await CreateService();
            return new PayStatsReporter(outputFolder, reportingService, logger);
        }

        public async Task<string?> EmployeeStatsCSV(IEnumerable<EmployeePayStat> paystats, string preferredFilename)
        {
            // Both queries are deferred, so paystats is read again each time they or the header
            // queries below run; it must give the same items on every enumeration.
            var plainActivity = paystats.SelectMany(p => p.PayItems)
                .Where(a => a.PayslipItemTypeId < 100);
            var nonGrossActivity = paystats.SelectMany(p => p.PayItems)
                .Where(a => a.PayslipItemTypeId >= 100);
            string[] wageheaders;

            var activityWageHeaders = plainActivity.Where(a => a.ActivityId != null)
                .Select(i => i.ActivityName).Distinct().OrderBy(a => a);

            // Other wage is appended after the sorted activity names, so it is always the last
            // wage column; getEmployeeStatsRow relies on that position to recognise it.
            if (plainActivity.Any(a => a.ActivityId == null))
            {
                wageheaders = activityWageHeaders.Concat(["Other wage"]).ToArray();
            }
            else
            {
                wageheaders = activityWageHeaders.ToArray();
            }
            // Types 100 and above get one column per distinct item type name, sorted, placed after
            // all wage columns.
            var nongrossheaders = nonGrossActivity.Select(a => a.PayslipItemTypeName).Distinct().OrderBy(a => a).ToArray();
            var dict = new Dictionary<string, object?>();

            //First row is header row
            var rows = new List<List<object?>> { getEmployeeStatsHeader(wageheaders, nongrossheaders) };

            //All remaining rows are employee paystats
            var employeeRows = paystats.Select(a => getEmployeeStatsRow(a, wageheaders, nongrossheaders));
            // AddRange runs the lazy row projection, so each employee row is built here, after the
            // header row.
            rows.AddRange(employeeRows);
            dict["rows"] = rows;

            var path = FileTool.PrepareOutputFilePath(preferredFilename, this.outfolder);
            // The stream is disposed once generation completes, closing the file before its path
            // is returned; FileMode.Create overwrites any file already at that path.
            using (var output = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                await this.reportingService.GenerateReportAsync(
                    REPORTNAME_EmployeePayStats, dict, output, null, true
                );
            }
            return path;
        }

        private static List<object?> getEmployeeStatsHeader(string[] wageheaders, string[] nongrossheaders)
        {
            var header = 
            new List<object?>()
            {
                "Period start"
                , "Period end"
                , "Employee Id"
                , "Name"
                , "Employer"
                , "Gross pay"
                , "Net pay"
                , "Hours"
                , "Region"
            };
            header.AddRange(wageheaders);
            header.AddRange(nongrossheaders);
            return header;
        }

        /// <summary>
        /// Fills the nine fixed columns, then one summed amount per header in header order, so cell
        /// positions match getEmployeeStatsHeader. Example: headers Packing, Picking, Other wage
        /// with items (type 1, Picking, 20), (type 1, Picking, 5) and (type 1, no activity, 7) give
        /// 0, 25, 7. An employee with no item for a header gets 0.
        /// </summary>
        private static List<object?> getEmployeeStatsRow(EmployeePayStat paystat, string[] wageheaders, string[] nongrossheaders)
        {
            var row = new List<object?>();
            row.Add(paystat.PayPeriodStart);
            row.Add(paystat.PayPeriodEnd);
            row.Add(paystat.EmployeeId);
            row.Add(paystat.EmployeeName);
            row.Add(paystat.EmployerName);
            row.Add(paystat.GrossPayAmount);
            row.Add(paystat.NetPayAmount);
            row.Add(paystat.HoursWorked);
            row.Add(paystat.Region);
            for (var i = 0; i < wageheaders.Length; i++)
            {
                decimal amount;
                // Only the last column can be the catch-all, and only when its header is exactly
                // Other wage.
                if (i == wageheaders.Length - 1 && wageheaders[i] == "Other wage")
                {
                    //if BMS has a null activity id for a wage then add all those wages together.
                    if (paystat.PayItems.Any(a => a.ActivityId == null))
                    {
                        amount = paystat.PayItems.Where(a => a.PayslipItemTypeId < 100 && a.ActivityId == null).Sum(b => b.Amount);
                    }
                    else
                    {
                        amount = paystat.PayItems.Where(a => a.PayslipItemTypeId < 100 && a.ActivityName == wageheaders[i]).Sum(b => b.Amount);
                    }
                }
                else
                {
                    amount = paystat.PayItems.Where(a => a.PayslipItemTypeId < 100 && a.ActivityName == wageheaders[i])
                    .Sum(b => b.Amount);
                }
                row.Add(amount);
            }

            for (var i = 0; i < nongrossheaders.Length; i++)
            {
                // Matched by item type name rather than activity; a name this employee lacks sums
                // to 0.
                var amount = paystat.PayItems.Where(a => a.PayslipItemTypeId >= 100 && a.PayslipItemTypeName == nongrossheaders[i])
                    .Sum(b => b.Amount);
                row.Add(amount);
            }
            return row;
        }
    }
}
