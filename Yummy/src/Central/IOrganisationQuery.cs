/*
 * Declares async lookups of Organisation records, either all of them or one by code, and of
 * OrgSumm summaries for a set of codes.
 */
using System.Threading.Tasks;

namespace Yummy.Central
{
  public  interface IOrganisationQuery
    {
        Task<System.Collections.Generic.IEnumerable<Organisation>> GetAllAsync();
        Task<Organisation> GetAsync(string code);

        Task<System.Collections.Generic.IEnumerable<OrgSumm>> GetSummsAsync(System.Collections.Generic.IEnumerable<string> codes);
    }
}
