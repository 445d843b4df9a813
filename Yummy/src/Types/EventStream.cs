global using EventStreams = Yummy.Types.EventStream;
global using EventStreamType = Yummy.Types.EventStream;
global using EventStreamId = Yummy.Types.EventStream;
global using Streams = Yummy.Types.EventStream;

namespace Yummy.Types;

/// <summary>
/// The event streams by name (also written EventStreams, EventStreamType, EventStreamId and Streams).
/// Values equal the YummyEventStreams constants; LocalOrg, Admin, Performance and PickingRateEvents
/// have no constant there and take values of their own.
/// </summary>
public enum EventStream
{
    LocalOrg = 1,
    Admin = 2,
    Performance = 3,
    PickingRateEvents = 4,
    Employee = YummyEventStreams.Employee,
    TimesheetEvents = YummyEventStreams.Work,
    PickRecordActivityEvents = YummyEventStreams.Picking,
    Packing = YummyEventStreams.Packing,
    Punnets = YummyEventStreams.PunnetIssue,
}
