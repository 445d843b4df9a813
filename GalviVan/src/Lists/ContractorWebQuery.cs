/*
 * Fetches contractors from the web API under the "contractor" path. When the application settings
 * load successfully, it applies gross-only options for workcover and payroll tax to each
 * contractor it returns. Every method starts the settings request first, then awaits the
 * contractor request, then awaits the settings, so the settings load runs while the contractor
 * request is in progress. If the settings result is not successful, the contractors are returned
 * without those options. Single-contractor methods look the options up by contractor Id, while
 * list methods pass the whole list and the global settings to Contractor.SetOptions.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Yummy.App;
using Yummy.Contractors;
using Yummy.Logging;
using Yummy.Types;

namespace GalviVan.Lists
{
    public class ContractorWebQuery(YummyWebApiClient api, IAppSettingsQuery settingsQuery) : IContractorQuery
    {
        private const string path = "contractor";
        private readonly YummyWebApiClient webapi = api;
        private readonly IAppSettingsQuery settingsQuery = settingsQuery;

        public async Task<Contractor> GetAsync(int id)
        {
            var settingsTask = settingsQuery.GetFMSSettings();
            var c = await webapi.GetAsync<Contractor>($"{path}/{id}",30);
            var settingsResult = await settingsTask;
            if (settingsResult.Success)
            {
                // Both flags are looked up in the global settings by this contractor's Id, so each
                // contractor can get its own workcover and payroll tax setting.
                c.SetOptions(settingsResult.Result.GlobalAppSettings.GetWorkcoverGrossOnly(c.Id), settingsResult.Result.GlobalAppSettings.GetPayrollTaxGrossOnly(c.Id));
            }
            return c;
        }

        public async Task<IEnumerable<Contractor>> GetAllAsync()
        {
            var settingsTask = settingsQuery.GetFMSSettings();
            // List results are handed to the static Contractor.SetOptions along with the global
            // settings, rather than looped over here one contractor at a time.
            IEnumerable<Contractor> c = await webapi.GetAsync<IEnumerable<Contractor>>($"{path}/",30);
            var settingsResult = await settingsTask;
            if (settingsResult.Success)
            {
                Contractor.SetOptions(c, settingsResult.Result.GlobalAppSettings);
            }
            return c;
        }

        public async Task<IEnumerable<Contractor>> GetPaidAsync(YummyYear finYearEnd)
        {
             var settingsTask = settingsQuery.GetFMSSettings();
            // The year goes into the path through its string form, so the URL depends on how
            // YummyYear formats itself.
            IEnumerable<Contractor> c =  await webapi.GetAsync<IEnumerable<Contractor>>($"{path}/paidyear/{finYearEnd}",30);
            var settingsResult = await settingsTask;
            if (settingsResult.Success)
            {
                Contractor.SetOptions(c, settingsResult.Result.GlobalAppSettings);
            }
            return c;
        }
        public async Task<IEnumerable<Contractor>> GetPaidAsync(YummyWeek week)
        {
            var settingsTask = settingsQuery.GetFMSSettings();
            // Year and Week go in as separate path segments, so Week 7 appears as the final "/7"
            // after the year segment.
            IEnumerable<Contractor> c = await webapi.GetAsync<IEnumerable<Contractor>>($"{path}/paidweek/{week.Year}/{week.Week}",30);
            var settingsResult = await settingsTask;
            if (settingsResult.Success)
            {
                Contractor.SetOptions(c, settingsResult.Result.GlobalAppSettings);
            }
            return c;
        }
        public async Task<IEnumerable<Contractor>> GetWorkingAsync(YummyWeek week)
        {
            var settingsTask = settingsQuery.GetFMSSettings();
            // Has the same shape as the paid-week request but uses the "working" segment.
            var c = await webapi.GetAsync<IEnumerable<Contractor>>($"{path}/working/{week.Year}/{week.Week}",30);
            var settingsResult = await settingsTask;
            if (settingsResult.Success)
            {
                Contractor.SetOptions(c, settingsResult.Result.GlobalAppSettings);
            }
            return c;
        }

        public async Task<Contractor> GetPrimaryCompanyAsync()
        {
            var settingsTask = settingsQuery.GetFMSSettings();
            // The fixed "primary" segment returns one contractor, which gets the same Id-based
            // options as GetAsync.
            Contractor c = await webapi.GetAsync<Contractor>($"{path}/primary",30);
            var settingsResult = await settingsTask;
            if (settingsResult.Success)
            {
                c.SetOptions(settingsResult.Result.GlobalAppSettings.GetWorkcoverGrossOnly(c.Id), settingsResult.Result.GlobalAppSettings.GetPayrollTaxGrossOnly(c.Id));
            }
            return c;
        }
    }
}
