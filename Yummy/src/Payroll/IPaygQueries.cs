/*
 * Declares PAYG summary reads by financial year, for a contractor or for one employee, a count for
 * the year, and year-to-date payment summaries over a period, the last of which come wrapped in
 * ResultMessage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Payroll;

public interface IPaygQueries
{
    Task<IEnumerable<PaygSummary>> GetForContractorAsync(YummyYear year, int contractorId);
    Task<PaygSummary> GetOneAsync(YummyYear year, int employeeId, int contractorId);
    Task<int> CountForFYAsync(YummyYear year);

    Task<ResultMessage<List<PaymentSummaryYtd>>> GetYtdForContractorAsync(DateTime periodStart, DateTime periodEnd, int contractorId);
    Task<ResultMessage<PaymentSummaryYtd>> GetOneYtdAsync(DateTime periodStart, DateTime periodEnd, int employeeId, int contractorId);


}
