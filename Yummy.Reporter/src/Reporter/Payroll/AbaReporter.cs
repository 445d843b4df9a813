/*
 * Builds a bank payment file in ABA text form for one employer's pay run and writes it through an
 * embedded text template. Validate gathers problems as messages without throwing, and
 * EmployerAbaFile assumes those checks passed. The template receives four row groups: a header,
 * one row per payslip, a row for the employer's own account carrying the total, and a totals row.
 * Create builds the reporting service before the reporter that uses it.
 */
using Dorrafen.Report;
using Dorrafen.Report.ReportTypes;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.Logging;
using Yummy.Payroll;

namespace Yummy.Reporter.Payroll;

public class AbaReporter
{
    public const string REPORTNAME_Aba = "Aba";
    
    private string outfolder;
    private readonly IReportingService reportingService;
    private readonly ILoggerFacade logger;

    public AbaReporter(string outputFolder, IReportingService reportingService, ILoggerFacade logger)
    {
        outfolder = outputFolder;
        this.reportingService = reportingService;
        this.logger = logger;
    }

    public static async Task<IReportingService> CreateService()
    {
        var type = new TextReportType();
        var aba = new ReportInfo(REPORTNAME_Aba, type.Name, "PassThrough")
        {
            TemplateFileName = "Yummy.Reporter.Payroll.aba.txt",
        };

        return await ReportingService.CreateAssemblyEmbedded([type], System.Reflection.Assembly.GetExecutingAssembly(), reports: new List<ReportInfo> { aba });

    }

    public static async Task<AbaReporter> Create(string outputFolder, ILoggerFacade logger)
    {
        var reportingService = await CreateService();
        return new AbaReporter(outputFolder, reportingService, logger);
    }

    /// <summary>
    /// Collects every problem instead of stopping at the first, and an empty array means the file
    /// can be built. Null or empty payslips yield no errors because EmployerAbaFile then writes no
    /// file.
    /// </summary>
    public static string[] Validate(Contractor contractor, IEnumerable<PayslipDisplayViewModel> payslips, IEnumerable<OrgEmployeeDto> employees)
    {
        var errors = new List<string>();
        if (payslips == null || payslips.Count() == 0) { return errors.ToArray(); }

        foreach (var payslip in payslips)
        {
            var employee = employees.FirstOrDefault(x => x.EmployeeId == payslip.EmployeeId);
            if (employee is null)
            {
                errors.Add($"We got a null employee {payslip.EmployeeId}");
            }
            else
            {
                var res = Employee.ValidateBankAccount(employee.BankBSB, employee.BankAccountNumber);
                if (!res.Valid)
                {
                    errors.Add($"ID {employee.EmployeeId} {res.Message}");
                }
            }
            
            // Only positive net pay passes: 0.00 gets one message, and any amount below zero gets
            // the other.
            if (payslip.NetPayAmount == 0.00m) errors.Add($"ID {payslip.EmployeeId} Net payment is zero!");
            if (payslip.NetPayAmount < 0.00m) errors.Add($"ID {payslip.EmployeeId} Net payment is negative!");
        }

        if (contractor.BankLetterCode == null || contractor.BankLetterCode.Length != 3) errors.Add("Employer needs a 3 letter Bank Abbreviation");

        // The BSB is held as a number, so it is written back with its leading zeros ("062001").
        var res2 = Employee.ValidateBankAccount(contractor.BankBSB?.ToString("000000"), contractor.BankAccountNumber);
        if (!res2.Valid) errors.Add("Employer " + res2.Message);
        return errors.ToArray();
    }

    public async Task<string> EmployerAbaFile(Contractor contractor, IEnumerable<PayslipDisplayViewModel> payslips, 
        IEnumerable<OrgEmployeeDto> employees, string suffix)
    {
        // Returns null and writes nothing when there is nothing to pay. Run Validate first,
        // because the row builders throw on an unmatched employee or on null bank details.
        if (payslips == null || payslips.Count() == 0) return null;
        var reportVariables = new Dictionary<string, object>();
        IDictionary<string, object> row1 = GetRow1(contractor);
        IDictionary<string, object>[] rows = ToRows(contractor, payslips, employees);
        IDictionary<string, object> row3 = GetRow3(contractor, payslips);
        IDictionary<string, object> row4 = GetRow4(payslips);

        // The template reads these four keys, and each holds an array of dictionaries, so the
        // single header, employer and totals rows are wrapped in one-element arrays.
        reportVariables["rowsA"] = new[] { row1 };
        reportVariables["rowsB"] = rows;
        reportVariables["rowsC"] = new[] { row3 };
        reportVariables["rowsD"] = new[] { row4 };

        var paymentDate = payslips.First().PayPeriodStart;
        var endDate = payslips.First().PayPeriodEnd;
        // Uses the first payslip's period end as six digits (year, month, day), so all payslips
        // are taken to share one period.
        var ddmmyy = endDate.ToString("yyMMdd");
        var safeBusinessName = FileTool.SafeFile(contractor.ContractorName.Replace(" ", ""));
        // The name loses its spaces, is passed through FileTool, and then keeps at most seven
        // characters. For example, a ten-letter name keeps its first seven, followed by the date,
        // the suffix and .ABA.
        if (safeBusinessName.Length > 6) safeBusinessName = safeBusinessName.Substring(0, 7);

        var filePath = FileTool.PrepareOutputFilePath($"ABA{safeBusinessName}{ddmmyy}{suffix}.ABA", outfolder);
        using var output = new FileStream(filePath, FileMode.Create, FileAccess.Write);

        var generated = await reportingService.GenerateReportAsync(REPORTNAME_Aba, reportVariables, output);
        if (!generated)
        {
            // The stream is closed before the delete so the open handle doesn't block removing the
            // unfinished file. The later using disposal of the closed stream does nothing.
            output.Dispose();
            File.Delete(filePath);
            throw new InvalidOperationException("ABA file generation failed.");
        }
        return filePath;
    }

    /// <summary>
    /// Builds one detail row per payslip, in order, matched to its employee by EmployeeId; First
    /// throws if no employee matches. Each payslip must implement IPayCosts for its NetPay.
    /// </summary>
    private static IDictionary<string, object>[] ToRows(Contractor contractor, IEnumerable<PayslipDisplayViewModel> payslips, 
        IEnumerable<OrgEmployeeDto> employees)
    {
        var shortBusinessName = contractor.BusinessName.Replace(" ", "");
        if (shortBusinessName.Length > 9) shortBusinessName = shortBusinessName.Substring(0, 9);
        var rows = new List<Dictionary<string, object>>();
        foreach (var payslip in payslips)
        {
            var shared = payslip as IPayCosts;
            var employee = employees.First(x => x.EmployeeId == payslip.EmployeeId);
            // Uses the stated account name, or "Last. First" built from the employee's names when
            // that is blank.
            var accountName = string.IsNullOrWhiteSpace(employee.BankAccountName) ?
                employee.LastName + ". " + employee.FirstName : employee.BankAccountName;
            var row = new Dictionary<string, object>();
            row.Add("Bsb", employee.BankBSB.Replace("-", "").Replace(" ", ""));
            row.Add("AccountNumber", employee.BankAccountNumber.Replace("-", "").Replace(" ", ""));
            // Net pay in dollars times 100 gives cents, e.g. 1234.56 becomes 123456.
            row.Add("Amount", shared.NetPay * 100);
            row.Add("AccountName", accountName);
            // The reference is the business name without spaces cut to nine characters, then a
            // space and the period end as dd/MM/yy.
            row.Add("TransRef", shortBusinessName + " " + payslip.PayPeriodEnd.ToString("dd/MM/yy"));
            row.Add("FromBsb", contractor.BankBSB);
            row.Add("FromAccount", contractor.BankAccountNumber.Replace("-", "").Replace(" ", ""));
            row.Add("EmployerName", contractor.BusinessName.Length > 16 ? contractor.BusinessName.Substring(0, 16) : contractor.BusinessName);
            row.Add("Filler", "");
            rows.Add(row);
        }
        return rows.ToArray();
    }

    private static IDictionary<string, object> GetRow1(Contractor c)
    {
        return new Dictionary<string, object>()
        {
            { "Filler", "" },
            { "Bank", c.BankLetterCode },
            { "EmployerName", c.BusinessName },
            { "BankApca", c.BankApcaNumber },
            { "ProcessDate", DateTime.Today }
        };
    }

    /// <summary>
    /// Mirrors a detail row but names the employer's own account as both target and source. It
    /// carries the summed net pay of every payslip in cents, cast to int.
    /// </summary>
    private static IDictionary<string, object> GetRow3(Contractor c, IEnumerable<PayslipDisplayViewModel> payslips)
    {
        var shortBusinessName = c.BusinessName.Replace(" ", "");
        if (shortBusinessName.Length > 9) shortBusinessName = shortBusinessName.Substring(0, 9);
        return new Dictionary<string, object>()
        {
            {"Bsb", c.BankBSB},
            {"AccountNumber", c.BankAccountNumber.Replace("-", "").Replace(" ", "")},
            {"Amount", (int) (payslips.Cast<IPayCosts>().Sum(a => a.NetPay) * 100)},
            {"AccountName", c.BusinessName},
            {"TransRef", shortBusinessName},
            {"FromBsb", c.BankBSB },
            {"FromAccount", c.BankAccountNumber.Replace("-", "").Replace(" ", "") },
            {"EmployerName", c.BusinessName.Length > 16 ? c.BusinessName.Substring(0, 16) : c.BusinessName },
            {"Filler", "" }
        };
    }

    private static IDictionary<string, object> GetRow4(IEnumerable<PayslipDisplayViewModel> payslips)
    {
        // Credit and debit hold the same sum. The record count is the detail rows plus the one
        // employer row, so three payslips give 4.
        var amount = (int)(payslips.Cast<IPayCosts>().Sum(a => a.NetPay) * 100);
        return new Dictionary<string, object>()
        {
            {"TotalCredit", amount},
            {"TotalDebit", amount},
            {"RecordCount", payslips.Count() + 1},
            {"Filler", ""}
        };
    }
}
