/*
 * Holds one packer's punnet balance for a week: opening counts, counts issued on each day and
 * closing counts, all lined up by the same punnet type order. A packed tally is derived from them
 * as opening plus issues minus closing. FromEvents builds one week per configured packer from
 * stored punnet events. When a row's count is overridden, the matching handler builds a
 * balance-opened, punnets-issued or balance-closed event and applies it to that row. It then
 * recounts the tally in place and publishes the enveloped event on Changed.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.Packing;
using Yummy.Types;

namespace Yummy.Packing.PunnetIssue;

public class EmployeePunnetIssueWeek
{
    string currentUser,
        currentStation,
        currentOrg;

    public DateTime WeekStarting { get; private set; }
    public int EmployeeId { get; private set; }
    public string EmployeeName { get; private set; }
    public string ContractorName { get; private set; }
    public PunnetCountViewModel[] Openings { get; private set; }
    public DailyIssueViewModel[] IssueDays { get; private set; }
    public PunnetCountViewModel[] Closings { get; private set; }
    /// <summary>
    /// Built on the first read of Packed and kept after that; overrides update these objects in
    /// place instead of replacing the array.
    /// </summary>
    PackedCountViewModel[] packed = null;
    public PackedCountViewModel[] Packed => packed ??= getPacked();

    public EmployeePunnetIssueWeek(
        DateTime weekStarting,
        int employeeId,
        string employeeName,
        string contractorName,
        PunnetCountViewModel[] openings,
        DailyIssueViewModel[] dailyIssues,
        PunnetCountViewModel[] closings,
        string currentUser,
        string currentStation,
        string currentOrg
    )
    {
        WeekStarting = weekStarting;
        EmployeeId = employeeId;
        EmployeeName = employeeName;
        ContractorName = contractorName;
        Openings = openings;
        IssueDays = dailyIssues;
        Closings = closings;
        this.currentOrg = currentOrg;
        this.currentStation = currentStation;
        this.currentUser = currentUser;

        // Each day's issues and the closings must match the openings in length, because getPacked
        // and updatePacked index all of them by the same position.
        int punnetcount = openings.Length;
        if (
            !IssueDays.All(a => a.Issues.Length == punnetcount)
            || closings.Length != punnetcount
        )
        {
            throw new ArgumentException("punnet count mismatch");
        }

        // ToArray forces the lazy Select so that each row's subscription is actually made.
        Openings
            .Select(a => a.Overridden.Subscribe(onOpenCountOverridden))
            .ToArray();
        IssueDays
            .SelectMany(a => a.Issues.Select(b => b.Overridden.Subscribe(onIssueCountOverridden)))
            .ToArray();
        Closings
            .Select(a => a.Overridden.Subscribe(onCloseCountOverridden))
            .ToArray();
    }

    private PackedCountViewModel[] getPacked()
    {
        // Each entry is the opening plus all days' issues minus the closing for that type. For
        // example, opening 10, issues of 5 and 3, and closing 4 give 14.
        var tally = new PackedCountViewModel[Openings.Length];
        for (int i = 0; i < Openings.Length; i++)
        {
            int count =
                Openings[i].Count
                + IssueDays.Sum(a => a.Issues[i].Count)
                - Closings[i].Count;

            tally[i] = new PackedCountViewModel(
                Openings[i].PunnetTypeId,
                Openings[i].PunnetDescription,
                count
            );
        }
        return tally;
    }

    private void updatePacked()
    {
        // Reading Packed builds the tally if it does not exist yet; each entry is then recounted
        // with the same formula as getPacked.
        var tally = this.Packed;
        for (int i = 0; i < Openings.Length; i++)
        {
            int count =
                Openings[i].Count
                + IssueDays.Sum(a => a.Issues[i].Count)
                - Closings[i].Count;

            tally[i].UpdateCount(count);
        }
    }

    private void onOpenCountOverridden(PunnetCountViewModel vm)
    {
        // The override is taken as the new opening balance itself and is dated 01:00 on the week's
        // start day.
        int qty = vm.Override;
        DateTimeOffset effAt = new DateTimeOffset(WeekStarting.Date.AddHours(1));
        var ev = (IEnvelope<PunnetBalanceOpenedEvent>)new PunnetBalanceOpenedEvent(
                id: Guid.NewGuid(),
                employeeId: EmployeeId,
                openedAt: effAt,
                punnetTypeId: vm.PunnetTypeId,
                quantity: qty,
                locationId: null
            )
            .Envelop(currentOrg, currentUser, currentStation);

        // Apply runs before updatePacked so the recount sees the applied event; the event is
        // published only after both.
        vm.Apply(PackingPunnet.From(ev));
        updatePacked();

        changedSubject.OnNext((IEnvelope<IYummyEvent>)ev);
    }

    private void onIssueCountOverridden(PunnetCountViewModel vm)
    {
        // Issues are recorded as a change. A row showing 8 that is overridden to 12 gives an event
        // of quantity 4, and 12 overridden to 5 gives -7.
        int qty = vm.Override - vm.Count;
        var issueDay = IssueDays.First(a => a.Issues.Contains(vm));
        DateTime dt;
        // Overrides for today use the current time. Earlier days use noon on that day, moved
        // forward one second at a time past any issue time already on the row, so if noon and
        // 12:00:01 are taken the event gets 12:00:02.
        if (issueDay.Date == DateTime.Today)
        {
            dt = DateTime.Now;
        }
        else
        {
            var existing = vm.Events.Select(a => a.IssuedAt);
            dt = issueDay.Date.Date.AddHours(12);
            while (existing.Contains(dt))
                dt = dt.AddSeconds(1);
        }

        var ev = (IEnvelope<PunnetsIssuedEvent>)new PunnetsIssuedEvent(
                id: Guid.NewGuid(),
                employeeId: EmployeeId,
                issuedAt: dt,
                punnetTypeId: vm.PunnetTypeId,
                quantity: qty,
                locationId: null
            )
            .Envelop(currentOrg, currentUser, currentStation);

        vm.Apply(PackingPunnet.From(ev));
        updatePacked();

        changedSubject.OnNext((IEnvelope<IYummyEvent>)ev);
    }

    private void onCloseCountOverridden(PunnetCountViewModel vm)
    {
        // The override becomes the closing balance, dated 23:00 on the last of the seven days from
        // WeekStarting.
        int qty = vm.Override;
        DateTimeOffset effAt = new DateTimeOffset(
            WeekStarting.Date.AddDays(7).AddHours(-1)
        );

        var ev = (IEnvelope<PunnetBalanceClosedEvent>)new PunnetBalanceClosedEvent(
                id: Guid.NewGuid(),
                employeeId: EmployeeId,
                closedAt: effAt,
                punnetTypeId: vm.PunnetTypeId,
                quantity: qty,
                locationId: null
            )
            .Envelop(currentOrg, currentUser, currentStation);

        vm.Apply(PackingPunnet.From(ev));
        updatePacked();

        changedSubject.OnNext((IEnvelope<IYummyEvent>)ev);
    }

    /// <summary>
    /// Emits each enveloped override event after the row and the tally have been updated.
    /// </summary>
    private Subject<IEnvelope<IYummyEvent>> changedSubject = new();
    public IObservable<IEnvelope<IYummyEvent>> Changed =>
        changedSubject.AsObservable();


    public static IEnumerable<EmployeePunnetIssueWeek> FromEvents(
        PunnetIssuePayRunConfig config,
        IEnumerable<PackingPunnet> pissues,
        IEnumerable<Contractor> allContractors,
        string currentUser,
        string currentStation,
        string currentOrg
    )
    {
        // Only closings dated after the week start are used; openings and issues are not filtered
        // by date here.
        var openeds = pissues.Where(a => a.IsOpening());
        var issueds = pissues.Where(a => a.IsIssue());
        var closeds = pissues.Where(a => a.IsClosing() && a.IssuedAt > config.WeekStarting);
        // The result is lazy, so each enumeration builds new week objects with new subscriptions
        // and new Changed streams.
        return config.Packers.Select(packer =>
        {
            var dayPackerOpens = openeds.Where(a => a.EmployeeId == packer.EmployeeId);
            var packerIssues = issueds.Where(a => a.EmployeeId == packer.EmployeeId);
            var dayPackerCloses = closeds.Where(a => a.EmployeeId == packer.EmployeeId);
            // An opening is kept only if no issue of its type for this packer has an earlier work
            // date; if there are no such issues, it is kept.
            var unsetOpens = dayPackerOpens.Where(o =>
                packerIssues
                    .Where(i => i.PunnetTypeId == o.PunnetTypeId)
                    .All(i => i.WorkDate >= o.WorkDate)
            );
            // In the same way, a closing is kept only if no issue of its type has a later work
            // date.
            var unsetCloses = dayPackerCloses.Where(o =>
                packerIssues
                    .Where(i => i.PunnetTypeId == o.PunnetTypeId)
                    .All(i => i.WorkDate <= o.WorkDate)
            );
            // Then an opening is kept only if every closing of its type is later than it, and a
            // closing only if every opening of its type is earlier.
            var unsetOpenGroups = unsetOpens.Where(o =>
                dayPackerCloses
                    .Where(i => i.PunnetTypeId == o.PunnetTypeId)
                    .All(i => i.IssuedAt > o.IssuedAt)
                );

            var unsetCloseGroups = unsetCloses.Where(c =>
                dayPackerOpens
                    .Where(i => i.PunnetTypeId == c.PunnetTypeId)
                    .All(i => i.IssuedAt < c.IssuedAt)
                );

            var openings = PunnetCountViewModel.GetOpenings(unsetOpenGroups, config.PunnetTypes);

            var issues = DailyIssueViewModel.GetDailyIssues(
                packerIssues,
                config.DaySet,
                config.PunnetTypes
            );

            var closings = PunnetCountViewModel.GetClosings(unsetCloseGroups, config.PunnetTypes);

            // The contractor name is null when no contractor has the packer's ContractorId.
            var empWeek = new EmployeePunnetIssueWeek(
                weekStarting: config.WeekStarting,
                employeeId: packer.EmployeeId,
                employeeName: packer.DisplayName,
                contractorName: allContractors
                    .Where(a => a.Id == packer.ContractorId)
                    .Select(c => c.ContractorName)
                    .FirstOrDefault(),
                openings: openings,
                dailyIssues: issues,
                closings: closings,
                currentUser: currentUser,
                currentStation: currentStation,
                currentOrg: currentOrg
            );

            return empWeek;
        });
    }
}
