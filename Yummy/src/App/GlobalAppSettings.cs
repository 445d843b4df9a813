/*
 * Holds the global pay and contractor settings, filling its properties through a SettingTool built
 * from the given dictionary, message stream and logger. The static SettingInfos lists declare each
 * setting's name, domain, default and three flags. GetAllKnownSettings merges these with the lists
 * of the other settings classes. Per-cultivar and per-contractor values are not properties but
 * keyed entries, read and written through the SettingTool under the base setting name with the
 * cultivar or contractor appended.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Yummy.Logging;
using Yummy.Serialisation;
using Yummy.Types;


namespace Yummy.App
{
    public class GlobalAppSettings
    {
        SettingTool s;
        public GlobalAppSettings(Dictionary<string, string> dic, IMessageStream mediator, ILoggerFacade logger)
        {
            s = new SettingTool(logger, mediator, dic);
            // Runs in the constructor after s is assigned, passing this instance, SettingInfos and
            // s together, so the keyed Get and Set methods below can rely on s being set.
            SettingTool.LoadProperties(this, SettingInfos, s);
        }
        /// <summary>
        /// Gets all known settings across all app settings classes i.e. this one, FM, etc
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<AppSettingInfo> GetAllKnownSettings()
        {
            // Order is this class, then server, client, FMS and field settings; Concat keeps
            // duplicates, so a name declared in two lists appears twice.
            return SettingInfos
                        .Concat(ServerAppSettings.SettingInfos)
                        .Concat(ClientAppSettings.SettingInfos)
                        .Concat(FMSAppSettings.SettingInfos)
                        .Concat(FieldAppSettings.SettingInfos);
        }


        #region "Properties"

        public decimal FullTimeHoursPerWeek { get; private set; }
        public decimal HourlyRateBase { get; private set; }
        public decimal HourlyRateCasual { get; private set; }
        public decimal SuperRate { get; private set; }
        public int[] RogueTrays { get; private set; }
        public string RogueTraysAlertEmail { get; private set; }
        public bool PieceRateEnabledByDefault { get; private set; }
        public bool PieceworkContractIsLevel1 { get; private set; }
        public bool StraightRates { get; private set; }
        public bool ShowEntitlementsOnPayslip { get; private set; }

        public Dictionary<string, bool> ContractorWorkCoverGrossOnly { get; private set; }
        public Dictionary<string, bool> ContractorPayrollTaxGrossOnly { get; private set; }

        public Dictionary<string, decimal> SalesRoyaltyCultivars { get; private set; }
        /// <summary>
        /// Arguments are name, domain, default and three flags; the fifth argument is true for
        /// exactly the three dictionary-typed properties (the two contractor gross-only settings
        /// and SalesRoyaltyCultivars).
        /// </summary>
        public static List<AppSettingInfo> SettingInfos = new List<AppSettingInfo>(){
                new AppSettingInfo("FullTimeHoursPerWeek",ApplicationDomain.Global, 38M, false, false, false),
			    new AppSettingInfo("HourlyRateBase",ApplicationDomain.Global, 21.38M, true, false, false),
			    new AppSettingInfo("HourlyRateCasual",ApplicationDomain.Global, 26.73M, true, false, false),
			    new AppSettingInfo("SuperRate",ApplicationDomain.Global, 0.105M, true, false, false),

			    new AppSettingInfo("RogueTrays",ApplicationDomain.Global, new int[]{}, false, false, false),
			    new AppSettingInfo("RogueTraysAlertEmail",ApplicationDomain.Global, null, false, false, false),
			    new AppSettingInfo("PieceRateEnabledByDefault",ApplicationDomain.Global, true, false, false, false),
			    new AppSettingInfo("PieceworkContractIsLevel1",ApplicationDomain.Global, true, false, false, false),
			    new AppSettingInfo("StraightRates",ApplicationDomain.Global, false, true, false, false),
			    new AppSettingInfo("ShowEntitlementsOnPayslip",ApplicationDomain.Global, true, false, false, false),
			    new AppSettingInfo("ContractorWorkCoverGrossOnly",ApplicationDomain.Global, false, true, true, false),
                new AppSettingInfo("ContractorPayrollTaxGrossOnly",ApplicationDomain.Global, false, true, true, false),

                new AppSettingInfo("SalesRoyaltyCultivars",ApplicationDomain.Global, null, false, true, false)          
            };

        #endregion
        #region "Other Methods"

        /// <summary>
        /// The cultivar name is appended directly to the base name, so cultivar "Gala" reads the
        /// key "SalesRoyaltyCultivarsGala".
        /// </summary>
        public decimal? GetRoyalty(string cultivarName)
        {
            return s.GetDecimal("SalesRoyaltyCultivars" + cultivarName);
        }
        /// <summary>
        /// Writes under the same concatenated key that GetRoyalty reads; the rate may be null.
        /// </summary>
        public void SetRoyalty(string cultivarName, decimal? ratePerTray)
        {
            s.SaveSetting("SalesRoyaltyCultivars" + cultivarName, ratePerTray);
        }
        /// <summary>
        /// Contractor 42 maps to the key "ContractorWorkCoverGrossOnly42"; a null from GetBoolean
        /// becomes false through GetValueOrDefault.
        /// </summary>
        public bool GetWorkcoverGrossOnly(int contractorId)
        {
            return s.GetBoolean("ContractorWorkCoverGrossOnly" + contractorId).GetValueOrDefault();
        }
        public void SetWorkcoverGrossOnly(int contractorId, bool grossOnly)
        {
            s.SaveSetting("ContractorWorkCoverGrossOnly" + contractorId, grossOnly);
        }
        /// <summary>
        /// Same pattern as the work cover flag, with keys such as "ContractorPayrollTaxGrossOnly42"
        /// and false when unset.
        /// </summary>
        public bool GetPayrollTaxGrossOnly(int contractorId)
        {
            return s.GetBoolean("ContractorPayrollTaxGrossOnly" + contractorId).GetValueOrDefault();
        }
        public void SetPayrollTaxGrossOnly(int contractorId, bool grossOnly)
        {
            s.SaveSetting("ContractorPayrollTaxGrossOnly" + contractorId, grossOnly);
        }
        #endregion
    }

    /// <summary>
    /// Declares the two client-domain settings, both with null defaults; no constructor here loads
    /// the properties, so they read false unless something assigns them.
    /// </summary>
    public class ClientAppSettings
    {

        public bool EnforceLocation { get; private set; }
        public bool AllowInactiveEmployees { get; private set; }

        public static List<AppSettingInfo> SettingInfos = new List<AppSettingInfo>(){
                new AppSettingInfo("EnforceLocation",ApplicationDomain.Client,null, false, false, false),
                new AppSettingInfo("AllowInactiveEmployees",ApplicationDomain.Client,null, false, false, false)
            };


    }

}
