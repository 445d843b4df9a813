/*
 * Builds the field app's view of settings from the shared dictionary. It passes the global, client
 * and field-app setting lists, in that order, to SettingTool.LoadProperties with a non-local tool.
 * Unlike FMSAppSettings, it creates no GlobalAppSettings instance.
 */
namespace Yummy.App
{
    using System.Collections.Generic;
    using System.Linq;
    using Yummy.Types;
    using Yummy.Logging;

    public class FieldAppSettings
    {
        private SettingTool s;

        public FieldAppSettings(
            Dictionary<string, string> dic,
            IMessageStream mediator,
            ILoggerFacade logger)
        {
            this.s = new SettingTool(logger, mediator, dic, local: false);
            SettingTool.LoadProperties(this,
                GlobalAppSettings.SettingInfos.Concat(Yummy.App.ClientAppSettings.SettingInfos).Concat(SettingInfos), this.s);
        }

        public bool AllowInactiveEmployees { get; private set; }
        public int[] RogueTrays { get; private set; }
        public bool SendTelemetryScales { get; private set; }
        /// <summary>
        /// True once the array holds at least one element; a null array throws
        /// NullReferenceException.
        /// </summary>
        public bool RogueTraysAlert => RogueTrays.Length > 0;

        public static List<AppSettingInfo> SettingInfos = new List<AppSettingInfo>()
        {
            new AppSettingInfo(nameof(SendTelemetryScales), ApplicationDomain.FieldApp, null, false, false, true),
        };
    }
}
