/*
 * Reads organisations from the central API under the organisation path: all of them, summaries for
 * a list of codes, or one by code. A failed result gives an empty list or null instead of an
 * error. Callers therefore cannot tell a failed request from no data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Central;

namespace GalviVan.Central {
    public class OrganisationWebQuery : IOrganisationQuery {
        readonly YummyWebApiClient apiClient;
        readonly string path = "organisation";

        public OrganisationWebQuery(YummyWebApiClient centralApiClient)
        {
            apiClient = centralApiClient;
        }

        public async Task<IEnumerable<Organisation>> GetAllAsync()
        {
            var res = await apiClient.GetResultMessageAsync<IEnumerable<Organisation>>(path + "/");
            if (res.Success) {
                return res.Result;
            } else {
                return new List<Organisation>();
            }

        }

        public async Task<IEnumerable<OrgSumm>> GetSummsAsync(IEnumerable<string> codes)
        {
            // Codes are joined with commas, so A and B request organisation/summs/A,B. No codes
            // leaves the segment empty.
            var res = await apiClient.GetResultMessageAsync<IEnumerable<OrgSumm>>(path + "/summs/" + String.Join(",", codes));
            if (res.Success) {
                return res.Result;
            } else {
                return new List<OrgSumm>();
            }
        }

        public async Task<Organisation> GetAsync(string code)
        {
            var res = await apiClient.GetResultMessageAsync<Organisation>(path + "/" + code);
            if (res.Success) {
                return res.Result;
            } else {
                // Null stands for both an unknown code and a failed request. FieldAppUpdateService
                // treats it as having no update information.
                return null as Organisation;
            }
        }
    }
}
