/*
 * Builds employee reports (a visa PDF form, an ID badge sheet with barcodes, and several CSV
 * exports) by packing data into dictionaries and passing them, with a report name, to a reporting
 * service that writes into a file in the output folder. The static factory first assembles the
 * report definitions, pairing each name with a renderer type and, for some, a template resource,
 * and creates the service from them. The instance methods then ask for reports by the same name
 * constants, so every name used in a generate call must also be registered in ComposeReportInfos.
 * Each method returns the written file's path, and the list-based ones return null for null or
 * empty input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Yummy;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.Hardware;
using Yummy.Logging;
using Dorrafen.Report;
using Dorrafen.Report.Ibex;
using Dorrafen.Report.ReportTypes;

namespace Yummy.Reporter.Employees
{
    public class EmployeesReporter
    {
        /// <summary>
        /// Output folder given to FileTool.PrepareOutputFilePath for every file this class writes;
        /// it is set once in the constructor.
        /// </summary>
        protected string outfolder;
        protected readonly IReportingService reportingService;
        protected readonly ILoggerFacade logger;

        public EmployeesReporter(string outputFolder, Dorrafen.Report.IReportingService reportingService, ILoggerFacade logger)
        {
            outfolder = outputFolder;
            this.reportingService = reportingService;
            this.logger = logger;
        }

        /// <summary>
        /// These names are the only link between a generate call and its registered ReportInfo, so
        /// renaming one here changes both sides together.
        /// </summary>
        const string REPORTNAME_SecondVisaReportPDF = "SecondVisaReportPDF";
        const string REPORTNAME_WorkDays = "Work Days Sheet";
        const string REPORTNAME_WorkDaysRaw = "Work Days Raw";
        const string REPORTNAME_EmployeesContact = "EmployeesContact";
        const string REPORTNAME_EmployeesImportant = "EmployeesImportant";
        const string REPORTNAME_EmployeeIdSheetPDF = "employee_id_sheet";
        const string REPORTNAME_AccumulatedHours = "AccumulatedHours";

        public static async Task<IReportingService> CreateService()
        {
            var reports = ComposeReportInfos();
            // Each renderer instance is created once and reused across entries, so Distinct passes
            // each type object once, while every ReportInfo is passed; templates are looked up in
            // the executing assembly and no extra settings dictionary is given.
            return await ReportingService.CreateAssemblyEmbedded(reports.Select((a) => a.Item2).Distinct().ToArray(), System.Reflection.Assembly.GetExecutingAssembly(), reports.Select((a) => a.Item1).ToArray(), (System.Collections.Generic.Dictionary<string, object>)null);
        }

        public static async Task<EmployeesReporter> Create(string outputFolder, ILoggerFacade logger)
        {
            IReportingService svc = await CreateService();
            return new EmployeesReporter(outputFolder, svc, logger);
        }

        public async Task<string> GenerateSecondVisaForm(OrgEmployeeDto employee, List<Contractor> contractors, SecondVisaWorkSummary summary)
        {
            var data = new Dictionary<string, object>();

            // The form wants the birth date split into boxes; for 5 March 1990 the three keys get
            // "05", "03" and "1990", and a null date leaves all three null.
            IDictionary<string, object?> e = DicTool.ToDic<OrgEmployeeDto>(employee);
            e["DayOfBirth"] = employee.DateOfBirth?.ToString("dd");
            e["MonthOfBirth"] = employee.DateOfBirth?.ToString("MM");
            e["YearOfBirth"] = employee.DateOfBirth?.ToString("yyyy");
            data["e"] = e;

            // SingleOrDefault expects at most one contractor with the employee's ContractorId; with
            // none, the contractor boxes stay blank as on the blank form.
            var tmpcontrac = contractors.SingleOrDefault((a) => a.Id == employee.ContractorId);
            // An empty dictionary stands in for a missing contractor so the two indexer
            // assignments below still work; more than one match makes SingleOrDefault throw rather
            // than pick one.
            IDictionary<string, object?> contractor = tmpcontrac == null ? new Dictionary<string, object?>() : DicTool.ToDic<Contractor>(tmpcontrac);
            // The email is split on '@': the first piece overwrites BusinessEmail and the last
            // piece becomes the domain, so with no '@' both keys hold the whole string, and a
            // blank or missing email makes both null.
            contractor["BusinessEmail"] = string.IsNullOrWhiteSpace(tmpcontrac?.BusinessEmail) ? null : tmpcontrac.BusinessEmail.Split('@').FirstOrDefault();
            contractor["BusinessEmailDomain"] = string.IsNullOrWhiteSpace(tmpcontrac?.BusinessEmail) ? null : tmpcontrac.BusinessEmail.Split('@').LastOrDefault();

            data["c"] = contractor;

            // Work-summary dates are split into day, month and year strings the same way as the
            // birth date, so each can fill its own box.
            dynamic ws = new System.Dynamic.ExpandoObject();
            ws.EmployeeId = summary.EmployeeId;
            ws.StartDay = summary.StartDate.ToString("dd");
            ws.StartMonth = summary.StartDate.ToString("MM");
            ws.StartYear = summary.StartDate.ToString("yyyy");
            ws.EndDay = summary.EndDate.ToString("dd");
            ws.EndMonth = summary.EndDate.ToString("MM");
            ws.EndYear = summary.EndDate.ToString("yyyy");
            ws.DaysWorked = summary.DaysWorked;
            data["ws"] = ws;

            // The file name combines the employee id and display name, so forms for different
            // employees land in separate files.
            var path = FileTool.PrepareOutputFilePath($"SecondVisaForm-{employee.EmployeeId}-{employee.GetDisplayName()}.pdf", this.outfolder);
            using FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write);
            // Null is passed for the capture stream, so unlike the ID sheet nothing written by the
            // service here is logged.
            await this.reportingService.GenerateReportAsync(REPORTNAME_SecondVisaReportPDF, data, fs, null, true);
            return path;
        }

        /// <summary>
        /// Renders the same report with the same three sections, e, c and ws, as the filled form,
        /// but every field is null, giving a form whose boxes are all empty.
        /// </summary>
        public async Task<string> GenerateBlankSecondVisaForm()
        {
            var data = new Dictionary<string, object>();

            dynamic e = new System.Dynamic.ExpandoObject();
            e.FirstName = null;
            e.LastName = null;
            e.PassportNumber = null;
            e.DateOfBirth = null;
            e.DayOfBirth = null;
            e.MonthOfBirth = null;
            e.YearOfBirth = null;
            data["e"] = e;

            dynamic contractor = new System.Dynamic.ExpandoObject();
            contractor.BusinessStreet = null;
            contractor.BusinessName = null;
            contractor.BusinessCity = null;
            contractor.BusinessPostcode = null;
            contractor.BusinessPhone = null;
            contractor.BusinessEmail = null;
            contractor.BusinessEmailDomain = null;
            contractor.ContactName = null;
            contractor.ContactPhone = null;
            contractor.ABN = null;
            data["c"] = contractor;

            dynamic ws = new System.Dynamic.ExpandoObject();
            ws.StartDay = null;
            ws.StartMonth = null;
            ws.StartYear = null;
            ws.EndDay = null;
            ws.EndMonth = null;
            ws.EndYear = null;
            ws.DaysWorked = null;
            ws.StartDate = null;
            ws.EndDate = null;
            data["ws"] = ws;

            var path = FileTool.PrepareOutputFilePath($"SecondVisaForm-blank.pdf", this.outfolder);
            using FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write);
            await this.reportingService.GenerateReportAsync(REPORTNAME_SecondVisaReportPDF, data, fs, null, true);
            return path;
        }

        public async Task<string?> WorkDaysSheet(IEnumerable<EmployeeWorkDay> records)
        {
            // Count() enumerates the sequence and First() below enumerates it again, so a lazy
            // query passed in runs more than once.
            if (records == null || records.Count() == 0)
            {
                return null;
            }

            IDictionary<string, object?> data = DicTool.ToTemplatedCsvData(records);
            // Only the first record's EmployeeId is used in the name, whatever the other records
            // hold.
            string path = FileTool.PrepareOutputFilePath($"Work days {records.First().EmployeeId}.csv", this.outfolder);
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                await this.reportingService.GenerateReportAsync(REPORTNAME_WorkDays, data, fs, null, true);
            }
            return path;
        }

        public async Task<string?> WorkDaysRaw(IEnumerable<EmployeeWorkDay> records)
        {
            if (records == null || records.Count() == 0)
            {
                return null;
            }

            // Unlike WorkDaysSheet this uses ToCsvData, and its report is registered without a
            // template file.
            IDictionary<string, object?> data = DicTool.ToCsvData(records);
            string path = FileTool.PrepareOutputFilePath($"Work days raw {records.First().EmployeeId}.csv", this.outfolder);
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                await this.reportingService.GenerateReportAsync(REPORTNAME_WorkDaysRaw, data, fs, null, true);
            }
            return path;
        }

        public async Task<string?> EmployeesWithContact(IEnumerable<OrgEmployeeDto> records)
        {
            if (records == null || records.Count() == 0)
            {
                return null;
            }

            IDictionary<string, object?> data = DicTool.ToTemplatedCsvData(records);
            // The file name is fixed, unlike the per-employee work-day files.
            string path = FileTool.PrepareOutputFilePath($"Employees contact info.csv", this.outfolder);
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                await this.reportingService.GenerateReportAsync(REPORTNAME_EmployeesContact, data, fs, null, true);
            }
            return path;
        }

        public async Task<string?> EmployeesWithImportantNumbers(IEnumerable<OrgEmployeeDto> records)
        {
            if (records == null || records.Count() == 0)
            {
                return null;
            }

            IDictionary<string, object?> data = DicTool.ToTemplatedCsvData(records);
            string path = FileTool.PrepareOutputFilePath($"Employee info and numbers.csv", this.outfolder);
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                await this.reportingService.GenerateReportAsync(REPORTNAME_EmployeesImportant, data, fs, null, true);
            }
            return path;
        }

        public async Task<string> GenerateEmployeeIdSheet(IEnumerable<EmployeeCardVM> employees, string filename)
        {
            // One Code128B encoder serves every row; each barcode encodes the EmployeeId as text,
            // with start and stop symbols included.
            IBarcode1DEncoder encoder = new Code128BEncoder();
            var data = new Dictionary<string, object>();
            var rows = new List<dynamic>();

            foreach (var emp in employees)
            {
                dynamic row = new System.Dynamic.ExpandoObject();
                row.EmployerName = emp.EmployerName;
                row.EmployeeId = emp.EmployeeId;
                row.EmployeeName = emp.DisplayName;
                row.FarmName = emp.FarmName;
                row.BarcodeEncoded = encoder.EncodeWithStartAndStop(new Scancode(BarcodeType.Code128B, emp.EmployeeId.ToString()));
                rows.Add(row);
            }

            data["rows"] = rows;

            // The timestamp goes down to the minute, so two sheets with the same name made within
            // one minute share a path.
            string filepath = FileTool.PrepareOutputFilePath($"{filename}-{DateTime.Now:yyyy-MM-dd HH:mm}.pdf", this.outfolder);

            using var output = new FileStream(filepath, FileMode.Create, FileAccess.Write);
            // Whatever the service writes to this second stream is decoded as UTF-8 and logged at
            // Info level once rendering completes.
            var stdout = new MemoryStream();
            await this.reportingService.GenerateReportAsync(REPORTNAME_EmployeeIdSheetPDF, data, output, stdout, true);
            var resultstr = Encoding.UTF8.GetString(stdout.ToArray());
            this.logger.Log(resultstr, Category.Info, Priority.None);
            return filepath;
        }

        public async Task<string?> AccumulatedHours(IEnumerable<AccumulatedHoursRecord> records)
        {
            if (records == null || records.Count() == 0)
            {
                return null;
            }
            // The as-of date comes from the first record alone and is used only in the file name.
            DateTime asOf = records.First().AsOfDate;
            IDictionary<string, object?> data = DicTool.ToCsvData(records);
            string path = FileTool.PrepareOutputFilePath($"Accumulated hours {asOf:yyyy-MM-dd}.csv", this.outfolder);
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                await this.reportingService.GenerateReportAsync(REPORTNAME_AccumulatedHours, data, fs, null, true);
            }
            return path;
        }

        /// <summary>
        /// Pairs each report name with a renderer, one IbexFoReportType and one CsvReportType
        /// shared by all entries; CreateService splits these pairs into the registration lists.
        /// </summary>
        protected static IEnumerable<(ReportInfo report, IReportType rtype)> ComposeReportInfos()
        {
            var ibexfo = new IbexFoReportType();
            var csv = new CsvReportType();

            // Template names are in namespace-qualified form and are resolved against the
            // executing assembly in CreateService; the raw work-days and accumulated-hours reports
            // set none.
            var rptSecondVisaReportPDF = new ReportInfo(REPORTNAME_SecondVisaReportPDF, ibexfo.Name, "PassThrough") { TemplateFileName = "Yummy.Reporter.Employees.secondvisareport_v3.fo" };
            var rptWorkDays = new ReportInfo(REPORTNAME_WorkDays, csv.Name, "PassThrough") { TemplateFileName = "Yummy.Reporter.Employees.work_days_sheet.txt" };
            var rptWorkDaysRaw = new ReportInfo(REPORTNAME_WorkDaysRaw, csv.Name, "PassThrough");
            var rptEmployeesContact = new ReportInfo(REPORTNAME_EmployeesContact, csv.Name, "PassThrough") { TemplateFileName = "Yummy.Reporter.Employees.employees_contact.txt" };
            var rptEmpIdsheet = new ReportInfo(REPORTNAME_EmployeeIdSheetPDF, ibexfo.Name, "PassThrough") { TemplateFileName = "Yummy.Reporter.Employees.employee_id_sheet.fo" };
            var rptAccHours = new ReportInfo(REPORTNAME_AccumulatedHours, csv.Name, "PassThrough");
            var rptEmployeesImportant = new ReportInfo(REPORTNAME_EmployeesImportant, csv.Name, "PassThrough") { TemplateFileName = "Yummy.Reporter.Employees.employees_important.txt" };
            
            // The first two entries cast to IReportType so the array's element type becomes
            // (ReportInfo, IReportType), after which the remaining entries convert implicitly.
            return new[] {
                (rptSecondVisaReportPDF, ibexfo as IReportType),
                (rptWorkDays, csv as IReportType),
                (rptWorkDaysRaw, csv),
                (rptEmployeesContact, csv),
                (rptEmpIdsheet, ibexfo),
                (rptAccHours, ibexfo),
                (rptEmployeesImportant, csv) };
        }
    }
}
