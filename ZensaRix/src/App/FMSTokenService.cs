/*
 * Reads and writes a single token string under the "token" key of the injected IAppConfig;
 * SetToken returns whatever the config's Set reports.
 */
using Yummy.App;

namespace ZensaRix.App
{
    public class FMSTokenService
    {
        private readonly IAppConfig userConfig;

        public FMSTokenService(IAppConfig userConfig)
        {
            this.userConfig = userConfig;
        }

        public string GetToken()
        {
            return userConfig.Get("token");
        }

        public bool SetToken(string token)
        {
            return userConfig.Set("token", token);
        }
    }
}
