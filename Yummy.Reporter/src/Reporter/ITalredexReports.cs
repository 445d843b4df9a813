/*
 * Three report contracts share one flow. A default RunReport gathers its arguments into a keyed
 * dictionary and hands it, with the output format, to the base ITalredexReport.RunReport. A static
 * run takes such a dictionary, copies the keys its template uses, and renders the named report
 * into memory. Each variant fails early with a message when given no payslips, and results come
 * back as a ResultMessage holding either the rendered stream or the service's captured output
 * text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dorrafen.Report;
using Dorrafen.Report.Utils;
using Yummy.Central;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.Payroll;
using Yummy.Types;

namespace Yummy.Reporter;

public interface ITalredexEmployerPayslipsReport  : ITalredexReport
{
    /// <summary>
    /// Default implementation that implementers may override; employer is read only for the failure
    /// message, and Count() walks the whole payslips sequence once before any data is built.
    /// </summary>
    public virtual Task<ResultMessage<Stream>> RunReport(string format, Contractor employer, Organisation org,
        IEnumerable<PayslipDisplayViewModel> payslips, DateTime startDate, DateTime endDate, decimal superRate, decimal gstRate)
    {
        if (payslips.Count() == 0)
            return Task.FromResult(ResultMessage<Stream>.Fail("No payslips for " + employer.ContractorName));

        var data = new Dictionary<string, object>
        {
            { "startDate", startDate },
            { "endDate", endDate },
            { "employer", employer },
            { "org", org },
            { "payslips", payslips },
            { "superRate", superRate },
            { "gstRate", gstRate },
        };
        // The cast reaches the two-argument RunReport declared on the base interface rather than
        // this overload.
        return ((ITalredexReport)this).RunReport(data, format);
    }

    /// <summary>
    /// Every listed key must be present in data, or the indexer throws KeyNotFoundException; keys
    /// not listed are dropped, so only these reach the template.
    /// </summary>
    public static async Task<ResultMessage<Stream>> run(
        IDictionary<string, object> data, string reportName, IReportingService reportingService)
    {
        var reportdata = new Dictionary<string, object>
        {
            { "startDate", data["startDate"] },
            { "endDate", data["endDate"] },
            { "employer", data["employer"] },
            { "org", data["org"] },
            { "payslips", data["payslips"] },
            { "superRate", data["superRate"] },
            { "gstRate", data["gstRate"] },
        };

        var output = new MemoryStream();
        // Captures the service's diagnostic output, which becomes the failure message when
        // generation does not succeed.
        var stdout = new MemoryStream();
        var success = await reportingService.GenerateReportAsync(
            reportName,
            reportdata,
            output,
            stdout,
            useRefactorReports: false
        );
        
        // On success the caller receives the output stream and owns it from then on.
        if(success)
            return ResultMessage.Succeed<Stream>(output);
        return ResultMessage<Stream>.Fail( stdout.ToUtf8String());
    }
}


public interface ITalredexPayslipsReport  : ITalredexReport
{
    public virtual Task<ResultMessage<Stream>> RunReport(string format, IEnumerable<PayslipDisplayViewModel> payslips,
        DateTime startDate, DateTime endDate, IEnumerable<Contractor> employers, decimal superRate, decimal gstRate)
    {
        // Same empty-payslip guard as the employer report, but with a general message, since no
        // single employer applies.
        if (payslips.Count() == 0)
            return Task.FromResult(ResultMessage<Stream>.Fail("No payslips!"));

        // Unlike the single-employer version, this carries a list of employers and no
        // organisation.
        var data = new Dictionary<string, object>
        {
            { "startDate", startDate },
            { "endDate", endDate },
            { "payslips", payslips },
            { "employers", employers },
            { "superRate", superRate },
            { "gstRate", gstRate },
        };
        return ((ITalredexReport)this).RunReport(data, format);
    }
    
    public static async Task<ResultMessage<Stream>> run(
        IDictionary<string, object> data, string reportName, IReportingService reportingService)
    {
        var reportdata = new Dictionary<string, object>
        {
            { "startDate", data["startDate"] },
            { "endDate", data["endDate"] },
            { "payslips", data["payslips"] },
            { "employers", data["employers"] },
            { "superRate", data["superRate"] },
            { "gstRate", data["gstRate"] },
        };

        var output = new MemoryStream();
        var stdout = new MemoryStream();
        var success = await reportingService.GenerateReportAsync(
            reportName,
            reportdata,
            output,
            stdout,
            useRefactorReports: false
        );
        
        if(success)
            return ResultMessage.Succeed<Stream>(output);
        return ResultMessage<Stream>.Fail( stdout.ToUtf8String());
    }
}

public interface ITalredexEmployeeReport  : ITalredexReport
{
    
    /// <summary>
    /// Covers one employee: only the dates, the employee and the payslips are passed, with no
    /// rates.
    /// </summary>
    public virtual Task<ResultMessage<Stream>> RunReport(string format,
        IEnumerable<PayslipDisplayViewModel> payslips, OrgEmployeeDto employee, DateTime startDate, DateTime endDate)
    {
        if (payslips.Count() == 0)
            return Task.FromResult(ResultMessage<Stream>.Fail("No payslips!"));
        
        var data = new Dictionary<string, object>
        {
            { "startDate", startDate },
            { "endDate", endDate },
            { "employee", employee },
            { "payslips", payslips },
        };
        return ((ITalredexReport)this).RunReport(data, format);
    }

    /// <summary>
    /// Same rendering path as the other run methods, with only the four employee-report keys
    /// copied.
    /// </summary>
    public static async Task<ResultMessage<Stream>> run(IDictionary<string, object> data, string reportName, IReportingService reportingService)
    {
        var reportdata = new Dictionary<string, object>
        {
            { "startDate", data["startDate"] },
            { "endDate", data["endDate"] },
            { "payslips", data["payslips"] },
            { "employee", data["employee"] },
        };

        var output = new MemoryStream();
        var stdout = new MemoryStream();
        var success = await reportingService.GenerateReportAsync(
            reportName,
            reportdata,
            output,
            stdout,
            useRefactorReports: false
        );
        
        if(success)
            return ResultMessage.Succeed<Stream>(output);
        return ResultMessage<Stream>.Fail( stdout.ToUtf8String());
    }
}
