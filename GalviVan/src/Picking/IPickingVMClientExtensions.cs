using Yummy.List;
using Yummy.Performance;
using Yummy.Picking;
using Yummy.Types;

namespace GalviVan.Picking;

/// <summary>
/// Extensions that publish picking warnings to the message stream.
/// </summary>
public static class IPickingVMClientExtensions {
    /// <summary>
    /// Tell the world about some warnings, so the back-end can handle them,
    /// such as displaying on the TV, or showing an alert on a HOC's phone, or sending them to a team leader,
    /// force-closing timesheets on hold, whathaveyou.
    /// </summary>
    public static async Task IssueWarnings(
        this IPickingVM vm,
        IMessageStream mediator,
        string stationName,
        DateTime issuedAt,
        int employeeId,
        WarningType[] warnings) {

        // One Warning per type, each with its own id, all sharing the station, employee and issue
        // time and tagged "PICKING".
        Warning[] msgs = warnings.Select(a => new Warning(Guid.NewGuid(), stationName, issuedAt, null, employeeId, null, a.Description, false, issuedAt, "PICKING")).ToArray();
        // All warnings go out together in one event.
        var warn = new WarningsIssuedEvent(Guid.NewGuid(), msgs, 30);
        await mediator.SendAsync(warn);
    }
}
