/*
 * Holds server settings. It builds a non-local SettingTool and a GlobalAppSettings from the same
 * dictionary, then passes only the server setting list to SettingTool.LoadProperties, so client
 * settings are not included.
 */
namespace Yummy.App
{
    using System.Collections.Generic;
    using Yummy.Logging;
    using Yummy.Types;

    public class ServerAppSettings
    {
        private SettingTool s;

        public ServerAppSettings(
            Dictionary<string, string> dic,
            IMessageStream mediator,
            ILoggerFacade logger)
        {
            this.s = new SettingTool(logger, mediator, dic, local: false);
            this.GlobalAppSettings = new GlobalAppSettings(dic, mediator, logger);
            SettingTool.LoadProperties(this, SettingInfos, this.s);
        }

        public GlobalAppSettings GlobalAppSettings { get; private set; }
        public decimal BillingRateChargedPerWorker { get; private set; }

        /// <summary>
        /// A single entry ties BillingRateChargedPerWorker to the server domain, along with 2.0m
        /// and three boolean arguments.
        /// </summary>
        public static List<AppSettingInfo> SettingInfos = new List<AppSettingInfo>()
        {
            new AppSettingInfo(nameof(BillingRateChargedPerWorker), ApplicationDomain.Server, 2.0m, true, false, false),
        };
    }
}
