/*
 * Declares async punnet issue reads in two forms: per work session through WorkSessionVars,
 * wrapped in ResultMessage, and per YummyWeek as bare collections. It also declares reads of the
 * week's PayRunState, packed versus sold as untyped objects, and packer totals between two dates.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;
using Yummy.Payroll;
namespace Yummy.Packing.PunnetIssue;

public interface IPunnetIssueQuery
{
    Task<ResultMessage<IEnumerable<PackingPunnet>>> GetPackingPunnetsAsync(Yummy.Performance.WorkSessionVars sessionVars);

    Task<ResultMessage<IEnumerable<PackingPunnet>>> GetPreviousClosingsAsync(Yummy.Performance.WorkSessionVars sessionVars);

    Task<IEnumerable<PackingPunnet>> GetPackingPunnetsAsync(YummyWeek week);

    Task<IEnumerable<PackingPunnet>> GetClosingsAsync(YummyWeek week);

    Task<PayRunState> GetPayRunStateAsync(YummyWeek week);

    Task<IEnumerable<object>> GetPackedVsSoldAsync(YummyWeek week);

    Task<IEnumerable<PackerTotal>> GetPackerTotalsAsync(System.DateTime start, System.DateTime end);
}
