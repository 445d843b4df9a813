/*
 * Loads payslips and payslip year-to-date figures from the "payroll/" routes, either by payslip id
 * or by date range filtered by employee, contractor or recruiter. The payslip methods receive
 * PayslipDto1 records, convert each with ToReal, and rewrap the outcome in a ResultMessage of
 * Payslip, keeping the server message in both the success and failure cases. The YTD methods pass
 * the client's ResultMessage straight through. GetPayslipItemTypes instead reads the whole
 * ResultMessage from the response body through GetAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Payroll;
using Yummy.Types;

namespace GalviVan.Payroll;

public class PayslipWebQuery : IPayslipQuery
{
    private YummyWebApiClient webApi;
    const string path = "payroll";

    public PayslipWebQuery(YummyWebApiClient webApi)
    {
        this.webApi = webApi;
    }

    public async Task<ResultMessage<Payslip>> GetPayslip(int payslipId)
    {
        var result = await webApi.GetExpectResultMessageAsync<PayslipDto1>($"{path}/payslip1byid/{payslipId}");
        // On success the single DTO is converted and the server message is carried across; on
        // failure only the message is kept and no payslip is built.
        if (result.Success) return ResultMessage<Payslip>.Succeed((result.Result.ToReal()), result.Message);
        else return ResultMessage<Payslip>.Fail(result.Message);
    }

    public async Task<ResultMessage<PayslipYtd>> GetPayslipYtd(int payslipId)
    {
        return await webApi.GetExpectResultMessageAsync<PayslipYtd>($"{path}/payslipytdbyid/{payslipId}");
    }


    public async Task<ResultMessage<List<Payslip>>> GetPayslips(DateTime periodStart, DateTime periodEnd)
    {
        // .Date removes the time before formatting, so a period end carrying a time of day still
        // sends only its calendar date.
        var result = await webApi.GetExpectResultMessageAsync<List<PayslipDto1>>($"{path}/payslip1bydate/{periodStart.Date.ToString("yyyy-MM-dd")}/{periodEnd.Date.ToString("yyyy-MM-dd")}");
        // ToList converts every DTO once, here, instead of deferring ToReal until each later
        // enumeration.
        if (result.Success) return ResultMessage<List<Payslip>>.Succeed((result.Result.Select(a => a.ToReal()).ToList()), result.Message);
        else return ResultMessage<List<Payslip>>.Fail(result.Message);
    }

    public async Task<ResultMessage<List<Payslip>>> GetPayslips(DateTime periodStart, DateTime periodEnd, int employeeId)
    {
        // Unlike the by-date route, the employee id comes before the two dates in this path.
        var result = await webApi.GetExpectResultMessageAsync<List<PayslipDto1>>($"{path}/payslip1byemployee/{employeeId}/{periodStart.Date.ToString("yyyy-MM-dd")}/{periodEnd.Date.ToString("yyyy-MM-dd")}");
        if (result.Success) return ResultMessage<List<Payslip>>.Succeed((result.Result.Select(a => a.ToReal()).ToList()), result.Message);
        else return ResultMessage<List<Payslip>>.Fail(result.Message);
    }

    public async Task<ResultMessage<List<Payslip>>> GetPayslipsForContractor(DateTime periodStart, DateTime periodEnd, int contractorId)
    {
        var result = await webApi.GetExpectResultMessageAsync<List<PayslipDto1>>($"{path}/payslip1bycontractor/{contractorId}/{periodStart.Date.ToString("yyyy-MM-dd")}/{periodEnd.Date.ToString("yyyy-MM-dd")}");
        if (result.Success) return ResultMessage<List<Payslip>>.Succeed((result.Result.Select(a => a.ToReal()).ToList()), result.Message);
        else return ResultMessage<List<Payslip>>.Fail(result.Message);
    }

    public async Task<ResultMessage<IEnumerable<Payslip>>> GetPayslipsForRecruiter(DateTime periodStart, DateTime periodEnd, int recruiterId)
    {
        var result = await webApi.GetExpectResultMessageAsync<IEnumerable<PayslipDto1>>($"{path}/payslip1byrecruiter/{recruiterId}/{periodStart.Date.ToString("yyyy-MM-dd")}/{periodEnd.Date.ToString("yyyy-MM-dd")}");
        // Although the declared type is IEnumerable, the converted payslips are materialised into
        // a list before being wrapped.
        if (result.Success) return ResultMessage<IEnumerable<Payslip>>.Succeed((result.Result.Select(a => a.ToReal()).ToList()), result.Message);
        else return ResultMessage<IEnumerable<Payslip>>.Fail(result.Message);
    }

    public async Task<ResultMessage<List<PayslipYtd>>> GetPayslipYtds(DateTime periodStart, DateTime periodEnd)
    {
        // This call and the contractor YTD call pass an extra argument of 300 to the client,
        // unlike the employee and recruiter YTD calls.
        return await webApi.GetExpectResultMessageAsync<List<PayslipYtd>>($"{path}/payslipytdbydate/{periodStart:yyyy-MM-dd}/{periodEnd:yyyy-MM-dd}", 300);
    }

    public async Task<ResultMessage<List<PayslipYtd>>> GetPayslipYtds(DateTime periodStart, DateTime periodEnd, int employeeId)
    {
        // The id segment precedes the dates here, matching the ordering used by the payslip routes
        // filtered by id.
        return await webApi.GetExpectResultMessageAsync<List<PayslipYtd>>($"{path}/payslipytdbyemployee/{employeeId}/{periodStart:yyyy-MM-dd}/{periodEnd:yyyy-MM-dd}");
    }

    public async Task<ResultMessage<List<PayslipYtd>>> GetPayslipYtdsForContractor(DateTime periodStart, DateTime periodEnd, int contractorId)
    {
        return await webApi.GetExpectResultMessageAsync<List<PayslipYtd>>($"{path}/payslipytdbycontractor/{contractorId}/{periodStart:yyyy-MM-dd}/{periodEnd:yyyy-MM-dd}", 300);
    }

    public async Task<ResultMessage<List<PayslipYtd>>> GetPayslipYtdsForRecruiter(DateTime periodStart, DateTime periodEnd, int recruiterId)
    {
        return await webApi.GetExpectResultMessageAsync<List<PayslipYtd>>($"{path}/payslipytdbyrecruiter/{recruiterId}/{periodStart:yyyy-MM-dd}/{periodEnd:yyyy-MM-dd}");
    }

    public async Task<ResultMessage<List<PayslipItemType>>> GetPayslipItemTypes()
    {
        // GetAsync is typed with the full ResultMessage, so Success and Message come from the
        // deserialised body rather than from the client wrapping a bare list.
        return await webApi.GetAsync<ResultMessage<List<PayslipItemType>>>($"{path}/payslipitemtypes");
    }

}
