/*
 * Loads application settings from the web API under the "app" path. The dated query returns raw
 * key/value pairs for a list of domains. The global, FMS and field getters each fetch a dictionary
 * and stop with a failure carrying the API message when the result failed or is null. Otherwise
 * they build their typed settings object from that dictionary, together with the message stream
 * and logger given at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Logging;
using Yummy.Types;
using Yummy.App;

namespace GalviVan.App;

public class AppSettingsWebQuery : IAppSettingsQuery
{
    private readonly YummyWebApiClient webapi;
    private readonly ILoggerFacade logger;
    private readonly Yummy.Types.IMessageStream mediator;
    readonly string path = "app";

    public AppSettingsWebQuery(YummyWebApiClient webapi, Yummy.Types.IMessageStream mediator, ILoggerFacade logger)
    {
        this.webapi = webapi;
        this.mediator = mediator;
        this.logger = logger;
    }

    public async Task<ResultMessage<Dictionary<string, string>>> GetSettings(DateTime asOf, params ApplicationDomain[] domains)
    {
        // Domains become a comma-separated list of their integer values, so values 1 and 4 give
        // "1,4". With no domains the segment is empty.
        var domainList = string.Join(',', domains.Select(a => (int)a).ToArray());
        // Only the date part is sent, in the sortable "s" format, so the time is always sent as
        // midnight, written as yyyy-MM-ddTHH:mm:ss.
        return await webapi.GetExpectResultMessageAsync<Dictionary<string, string>>($"{path}/settings/{asOf.Date:s}/{domainList}");
    }

    public async Task<ResultMessage<GlobalAppSettings>> GetGlobalAppSettings()
    {
        var res = await webapi.GetExpectResultMessageAsync<Dictionary<string, string>>($"{path}/globalAppSettings");
        // On failure only the API message is carried over, into a result of the settings type, and
        // no settings object is built.
        if (res.FailedOrNull) {
            return ResultMessage<GlobalAppSettings>.Fail(res.Message);
        }
        GlobalAppSettings dep = new GlobalAppSettings(res.Result, mediator, logger);
        return ResultMessage.Succeed(dep);
    }

    public async Task<ResultMessage<FMSAppSettings>> GetFMSSettings()
    {
        var res = await webapi.GetExpectResultMessageAsync<Dictionary<string, string>>($"{path}/fmsAppSettings");
        if (res.FailedOrNull) {
            return ResultMessage<FMSAppSettings>.Fail(res.Message);
        }
        FMSAppSettings dep = new FMSAppSettings(res.Result, mediator, logger);
        return ResultMessage.Succeed(dep);
    }

    public async Task<ResultMessage<FieldAppSettings>> GetFieldAppSettings()
    {
        var res = await webapi.GetExpectResultMessageAsync<Dictionary<string, string>>($"{path}/fieldAppSettings");
        if (res.FailedOrNull) {
            return ResultMessage<FieldAppSettings>.Fail(res.Message);
        }
        FieldAppSettings dep = new FieldAppSettings(res.Result, mediator, logger);
        return ResultMessage.Succeed(dep);
    }


    public Task<ResultMessage<ServerAppSettings>> GetServerAppSettings()
    {
        throw new NotImplementedException();
    }
}
