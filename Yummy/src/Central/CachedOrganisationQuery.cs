/*
 * Serves organisation lookups from in-memory copies of what a wrapped IOrganisationInfoQuery
 * returns, and reloads them only after the configured expiry has passed. Every public lookup first
 * calls check, which may replace both lists, and then reads from them. The Organisation list is
 * rebuilt from each new OrganisationInfo snapshot. The async methods contain no await and run
 * synchronously. GetSampleData is a separate static source of six fixed OrganisationInfo values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Yummy.Central;

public class CachedOrganisationQuery:IOrganisationInfoQuery, IOrganisationQuery
{
    List<Organisation> orgs;
    List<OrganisationInfo> infos;
    
    
    readonly IOrganisationInfoQuery q;

    /// <summary>
    /// Holds the ticks of DateTime.Now at the last reload. Because it starts at zero, the elapsed
    /// time on the first call covers the whole date range, so the first lookup loads unless expiry
    /// is longer than that.
    /// </summary>
    long lastCheck = 0;
    TimeSpan expiry;
    public CachedOrganisationQuery(IOrganisationInfoQuery q, TimeSpan expiry)
    {
        this.q = q;
        this.expiry = expiry;
    }
    
    /// <summary>
    /// Reloads when the time since lastCheck exceeds expiry. With a five-minute expiry, a call four
    /// minutes after a reload uses the cached lists and a call six minutes after reloads. If the
    /// wrapped GetInfos throws, both lists and lastCheck stay unchanged, so the next call tries
    /// again.
    /// </summary>
    void check()
    {
        if (TimeSpan.FromTicks(DateTime.Now.Ticks - lastCheck) > this.expiry)
        {
            this.infos = new List<OrganisationInfo>(this.q.GetInfos());
            this.orgs = new List<Organisation>(this.infos.Select(a => a.ToOrganisation()));
            this.lastCheck = DateTime.Now.Ticks;
        }
    }

    public async Task<IEnumerable<Organisation>> GetAllAsync()
    {
        check();

        // ToArray returns a copy, so callers cannot change the cached list.
        return orgs.ToArray();
    }

    public async Task<IEnumerable<OrgSumm>> GetSummsAsync(IEnumerable<string> codes)
    {
        check();
        return orgs.Select(a => new OrgSumm(a.Code, a.Name, a.ShortCode, null)).ToArray();
    }

    public async Task<Organisation> GetAsync(string code)
    {
        check();

        // The code must match exactly and case-sensitively. When no organisation matches, the
        // result is the default value.
        return orgs.FirstOrDefault(a => a.Code == code);
    }

    public OrganisationInfo GetInfo(string code)
    {
        check();
        return infos.FirstOrDefault(a => a.Code == code);
    }

    public IEnumerable<OrganisationInfo> GetInfos()
    {
        check();
        // Returns the cached list itself, not a copy as GetAllAsync does.
        return this.infos;
    }

    /// <summary>
    /// Builds six fixed entries that share one API root. Feature names are passed to
    /// FeatureSet.FromFeatures as comma-separated strings.
    /// </summary>
    public static IEnumerable<OrganisationInfo> GetSampleData()
    {
        var apiroot = "https://api.farmplatform.example/";
        var hillside = new OrganisationInfo("HO", "hillside","HILL","Hillside Orchards", 0, 1, new Types.SemVersion(1,3,0), new Types.SemVersion(1,0,0), new Types.SemVersion(1,0,0), apiroot, 1, FeatureSet.FromFeatures("Agronomy,Payroll,PayrollPaymentSummaries,PayrollCostBreakdown"));
        var greenvale = new OrganisationInfo("GV", "greenvale", "GRNV", "Greenvale Produce", 3, 1, new Types.SemVersion(1,3,0), new Types.SemVersion(1,0,0), new Types.SemVersion(1,0,0), apiroot, 1, FeatureSet.FromFeatures("Payroll") );
        var riverbend = new OrganisationInfo("RB", "riverbend", "RIVB", "Riverbend", 2, 1, new Types.SemVersion(1,3,0), new Types.SemVersion(1,0,0), new Types.SemVersion(1,0,0), apiroot, 7, FeatureSet.FromFeatures("Agronomy,Payroll,PayrollPaymentSummaries,PayrollCostBreakdown"));
        
        var yummyFarm = new OrganisationInfo("YF", "yummyfarm", "YUMM", "Yummy Farm", 1, 1, new Types.SemVersion(1,3,0), new Types.SemVersion(1,0,0), new Types.SemVersion(1,0,0), apiroot, 1, FeatureSet.FromFeatures("Agronomy,Payroll,PayrollPaymentSummaries,PayrollCostBreakdown"));
        var berryYummy = new OrganisationInfo("BYM", "berryyummy", "BYM", "Berry Yummy", 1, 1, new Types.SemVersion(1,3,0), new Types.SemVersion(1,0,0), new Types.SemVersion(1,0,0), apiroot, 1, FeatureSet.FromFeatures("Payroll,PayrollPaymentSummaries,PayrollCostBreakdown"));
        var strawberryDc = new OrganisationInfo("SDC", "strawberrydc", "STDC", "Strawberry DC", 1, 1, new Types.SemVersion(1,3,0), new Types.SemVersion(1,0,0), new Types.SemVersion(1,0,0), apiroot, 1, FeatureSet.FromFeatures("Payroll,PayrollPaymentSummaries,PayrollCostBreakdown"));
        
        return new List<OrganisationInfo>(new OrganisationInfo[]{hillside,greenvale,riverbend,yummyFarm, berryYummy, strawberryDc});
    }
}
