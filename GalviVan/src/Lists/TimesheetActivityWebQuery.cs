/*
 * Pulls the full list of timesheet activities from the work/activityp route as protobuf binary,
 * with a timeout argument of 30, to serve the basic sync query interface.
 */
using Yummy.Packing;
using Yummy.Sync;
using Yummy.Types;
using Yummy.Work;

namespace GalviVan.Lists;

public class TimesheetActivityWebQuery : IBasicSyncQuery<TimesheetActivityDto>
{
    const string path = "work";

    private readonly YummyWebApiClient webapi;

    public TimesheetActivityWebQuery(YummyWebApiClient api)
    {
        webapi = api;
    }

    public async Task<ResultMessage<IEnumerable<TimesheetActivityDto>>> PullAllAsync()
    {
        var route = $"{path}/activityp";
        return await webapi.GetResultMessageAsync<IEnumerable<TimesheetActivityDto>>(route, Yummy.Serialisation.SerializationMethod.ProtoBufferBinary, 30);
    }
}
