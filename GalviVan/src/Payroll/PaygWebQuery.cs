/*
 * Reads PAYG summaries, counts and year-to-date payment summaries through the web API under
 * "payg/". The methods differ in how they handle failure. GetOneAsync throws the server message,
 * the two ytd methods hand the ResultMessage back for the caller to inspect, and the
 * GetAsync-based methods return whatever the client's GetAsync yields.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Payroll;
using Yummy.Serialisation;
using Yummy.Types;

namespace GalviVan.Payroll;

public class PaygWebQuery : IPaygQueries
{
    private readonly YummyWebApiClient webapi;

    public PaygWebQuery(YummyWebApiClient webapi)
    {
        this.webapi = webapi;
    }

    public async Task<PaygSummary> GetOneAsync(YummyYear year, int employeeId, int contractorId)
    {
        // The year goes into the route through YummyYear's string form, and JSON serialisation is
        // requested explicitly for this call.
        var result = await webapi.GetExpectResultMessageAsync<PaygSummary>($"payg/one/{year}/{employeeId}/{contractorId}", SerializationMethod.Json);
        if (result.Success) return result.Result;

        throw new Exception(result.Message);
    }

    public async Task<IEnumerable<PaygSummary>> GetForContractorAsync(int year, int contractorId)
    {
        // The int overload wraps the year in a YummyYear, so its route text matches the one built
        // by the YummyYear overload.
        var yr  = new YummyYear(year);
        return await webapi.GetAsync<IEnumerable<PaygSummary>>($"payg/{yr}/{contractorId}");
    }

    public async Task<IEnumerable<PaygSummary>> GetForContractorAsync(YummyYear year, int contractorId) => await webapi.GetAsync<IEnumerable<PaygSummary>>($"payg/{year}/{contractorId}");


    public async Task<int> CountForFYAsync(YummyYear financialYearEnd) => await webapi.GetAsync<int>($"payg/count/{financialYearEnd}");

    public async Task<ResultMessage<PaymentSummaryYtd>> GetOneYtdAsync(DateTime periodStart, DateTime periodEnd, int employeeId, int contractorId)
    {

        // A failed lookup is not thrown here; callers must check Success before using Result.
        return await webapi.GetExpectResultMessageAsync<PaymentSummaryYtd>($"payg/ytd/one/{periodStart:yyyy-MM-dd}/{periodEnd:yyyy-MM-dd}/{employeeId}/{contractorId}");
    }

    public async Task<ResultMessage<List<PaymentSummaryYtd>>> GetYtdForContractorAsync(DateTime periodStart, DateTime periodEnd, int contractorId)
    {
       
        return await webapi.GetExpectResultMessageAsync<List<PaymentSummaryYtd>>($"payg/ytd/{periodStart:yyyy-MM-dd}/{periodEnd:yyyy-MM-dd}/{contractorId}");
    }

}
