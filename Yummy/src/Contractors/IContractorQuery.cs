using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Contractors;

/// <summary>
/// Contractor lookups, including the primary employer used for tax.
/// </summary>
public interface IContractorQuery
{
    Task<Contractor> GetAsync(int id);


    Task<IEnumerable<Contractor>> GetAllAsync();
    /// <summary>
    /// Financial-year overload; the week overload below returns contractors with employees paid
    /// that week.
    /// </summary>
    Task<IEnumerable<Contractor>> GetPaidAsync(YummyYear finYearEnd);
    ///<summary>Return contractors with employees paid in this week</summary>
    Task<IEnumerable<Contractor>> GetPaidAsync(YummyWeek week);
    /// <summary>
    /// Contractors working in the week, as distinct from those paid in it.
    /// </summary>
    Task<IEnumerable<Contractor>> GetWorkingAsync(YummyWeek week);
    ///<summary>Return the contractor that tax as a 'primary' employer</summary>
    Task<Contractor> GetPrimaryCompanyAsync();
}
