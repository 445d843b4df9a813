/*
 * Holds the settings for the FMS domain, read from a string dictionary that it also uses to build
 * a GlobalAppSettings instance. The constructor passes the combined client and FMS setting lists
 * to SettingTool.LoadProperties, together with a non-local SettingTool. Four properties have
 * public setters, and each one updates its backing field and then calls SaveSetting under the
 * property's own name. The remaining properties have private setters only.
 */
namespace Yummy.App
{
    using System.Collections.Generic;
    using System.Linq;
    using Yummy.Types;
    using Yummy.Logging;

    public class FMSAppSettings
    {
        /// <summary>
        /// Created first in the constructor, because LoadProperties and every public setter depend
        /// on it.
        /// </summary>
        private SettingTool s;
        private decimal? salesCommissionDefault;
        private decimal? salesLoanRepaymentDefault;
        private DivLocFilter financialFilterDefault;
        private MyobExportTemplate myobExportTemplate;

        public FMSAppSettings(
            Dictionary<string, string> dic,
            IMessageStream mediator,
            ILoggerFacade logger)
        {
            this.s = new SettingTool(logger, mediator, dic, local: false);
            this.GlobalAppSettings = new GlobalAppSettings(dic, mediator, logger);
            // The client list comes before the FMS list in this sequence. Concat is lazy, so
            // neither list is enumerated until LoadProperties walks the sequence.
            SettingTool.LoadProperties(this,
                Yummy.App.ClientAppSettings.SettingInfos.Concat(SettingInfos), this.s);
        }

        public ClientAppSettings ClientAppSettings { get; private set; }
        public GlobalAppSettings GlobalAppSettings { get; private set; }

        public bool SendTelemetryFMS { get; private set; }
        public bool FeaturePayroll { get; private set; }

        public decimal? SalesCommissionDefault
        {
            get { return this.salesCommissionDefault; }
            set
            {
                this.salesCommissionDefault = value;
                // Casting to object boxes the nullable decimal, so a null value reaches
                // SaveSetting as a null reference rather than as a value.
                this.s.SaveSetting(nameof(SalesCommissionDefault), (object)value);
            }
        }

        public decimal? SalesLoanRepaymentDefault
        {
            get { return this.salesLoanRepaymentDefault; }
            set
            {
                this.salesLoanRepaymentDefault = value;
                this.s.SaveSetting(nameof(SalesLoanRepaymentDefault), (object)value);
            }
        }
        public DivLocFilter FinancialFilterDefault
        {
            get { return this.financialFilterDefault; }
            set
            {
                this.financialFilterDefault = value;
                this.s.SaveSetting(nameof(FinancialFilterDefault), value);
            }
        }

        public bool EnablePreviousBmsId { get; private set; }

        public MyobExportTemplate MyobExportTemplate
        {
            get { return this.myobExportTemplate; }
            set
            {
                this.myobExportTemplate = value;
                this.s.SaveSetting(nameof(MyobExportTemplate), value);
            }
        }
        public bool UseEmbeddedBrowserStp { get; private set; }

        /// <summary>
        /// Keys come from nameof, so renaming a property also changes the key it is stored and read
        /// under, and values saved under the old name would no longer match.
        /// </summary>
        public static List<AppSettingInfo> SettingInfos = new List<AppSettingInfo>()
        {
            new AppSettingInfo(nameof(SendTelemetryFMS), ApplicationDomain.FMS, false, false, false, true),
            new AppSettingInfo(nameof(FeaturePayroll), ApplicationDomain.FMS, true),
            new AppSettingInfo(nameof(SalesCommissionDefault), ApplicationDomain.FMS, null),
            new AppSettingInfo(nameof(SalesLoanRepaymentDefault), ApplicationDomain.FMS, null),
            new AppSettingInfo(nameof(FinancialFilterDefault), ApplicationDomain.FMS, null),
            new AppSettingInfo(nameof(EnablePreviousBmsId), ApplicationDomain.FMS, false),
            new AppSettingInfo(nameof(MyobExportTemplate), ApplicationDomain.FMS, null, true, false, false),
            new AppSettingInfo(nameof(UseEmbeddedBrowserStp), ApplicationDomain.FMS, false),
        };
    }
}
