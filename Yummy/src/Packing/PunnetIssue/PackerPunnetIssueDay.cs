/*
 * Builds and edits one packer's punnet tally for one work day. FromEvents splits stored punnet
 * events into openings, issues and closings for each packer and builds one PackerPunnetIssueDay
 * per packer. Each day object then listens to the override streams of its count view models. It
 * turns each override into an opened, issued or closed event, applies that event to the view
 * model, recomputes the packed counts and publishes the envelope on Changed. MarkAsAbsent and Quit
 * write batches of such events in the same way, and PackerTotal groups per-employee pack totals
 * from database rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Yummy.Packing.PunnetIssue
{
    /// <summary>
    /// Holds three parallel arrays of counts per punnet type and derives packed as opening plus
    /// issued minus closing for each punnet type.
    /// </summary>
    public class PackerPunnetIssueDay
    {
        public PackerPunnetIssueDay(DateTime day, int employeeId, string employeeName, string contractorName, OpenBalanceViewModel[] openings, PunnetCountViewModel[] issues, PunnetCountViewModel[] closings, string currentUser, string currentStation, string currentOrg, int locationId, Performance.IPerfWorker perf) 
        {
            WorkDate = day;
            EmployeeId = employeeId;
            EmployeeName = employeeName;
            ContractorName = contractorName;
            Openings = openings;
            Issues = issues;
            Closings = closings;

            this.currentOrg = currentOrg;
            this.currentStation = currentStation;
            this.currentUser = currentUser;
            this.locationId = locationId;

            var punnetTypeCount = openings.Length;

            // getPacked and updatePacked pair the three arrays by index, so all three must list
            // the same punnet types in the same order; only the lengths are checked here.
            if (Issues.Length != punnetTypeCount || closings.Length != punnetTypeCount)
            {
                throw new ArgumentException("punnet count mismatch");
            }

            Perf = perf;

            // Select is lazy, so ToArray is what makes each Subscribe call run now; without it no
            // override would ever reach the handlers below.
            Openings.Select(a => a.Overridden.Subscribe(onOpenCountOverridden)).ToArray();
            Issues.Select(a => a.Overridden.Subscribe(onIssueCountOverridden)).ToArray();
            Closings.Select(a => a.Overridden.Subscribe(onCloseCountOverridden)).ToArray();
        }

        public DateTime  WorkDate { get; private set; }
        public int EmployeeId { get; private set; }
        public string EmployeeName { get; private set; }
        public string ContractorName { get; private set; }
        public OpenBalanceViewModel[] Openings { get; private set; }
        public PunnetCountViewModel[] Issues { get; private set; }
        public PunnetCountViewModel[] Closings { get; private set; }

        /// <summary>
        /// Created on the first read of Packed and then reused. updatePacked changes the counts
        /// inside these same objects instead of replacing the array, so anything already holding
        /// the array sees the new values.
        /// </summary>
        PackedCountViewModel[] packed;
        public PackedCountViewModel[] Packed
        {
            get
            {
                if (packed == null)
                {
                    packed = getPacked();
                }

                return packed;
            }
        }

        private string currentUser;
        private string currentStation;
        private string currentOrg;
        private int locationId;

        private PackedCountViewModel[] getPacked()
        {
            var packedVMs = new PackedCountViewModel[Openings.Length];

            for (int i = 0; i < Openings.Length; i++)
            {
                var punnetTypeId = Openings[i].PunnetTypeId;
                var punnetDesc = Openings[i].PunnetDescription;
                // Example: opening 10, issued 25 and closing 5 give a packed count of 30.
                var packedCount = (Openings[i].Count + Issues[i].Count) - Closings[i].Count;
                packedVMs[i] = new PackedCountViewModel(punnetTypeId, punnetDesc, packedCount);
            }

            return packedVMs;
        }

        private void updatePacked()
        {
            // Reading Packed builds the array first if nothing has read it yet.
            var packedVMs = Packed;

            for (int i = 0; i < Openings.Length; i++)
            {
                var packedCount = (Openings[i].Count + Issues[i].Count) - Closings[i].Count;
                packedVMs[i].UpdateCount(packedCount);
            }
        }

        public Performance.IPerfWorker Perf { get; private set; }

        public IObservable<Types.IEnvelope<Types.IYummyEvent>> Changed => changedSubject.AsObservable();
        private Subject<Types.IEnvelope<Types.IYummyEvent>> changedSubject = new Subject<Types.IEnvelope<Types.IYummyEvent>> ();

        public bool ClockedOn => Perf.ClockedOn;

        public bool ClockedOff => Perf.ClockedOff;

        private void onOpenCountOverridden(OpenBalanceViewModel vm)
        {
            var count = vm.Override;
            // Openings are stamped at 01:00 of the work date and closings at 23:00, so an opening
            // falls before the noon issues written by Quit and a closing falls after them.
            var openedAt = new DateTimeOffset(WorkDate.AddHours(1));

            var ev = new PunnetBalanceOpenedEvent(Guid.NewGuid(), EmployeeId, openedAt, vm.PunnetTypeId, count, locationId);
            var env = (Types.IEnvelope<Types.IYummyEvent>)ev.Envelop(currentOrg, currentUser, currentStation);
            // The view model takes the event first, then packed is recomputed from the counts
            // after Apply, and only then is the envelope published, so a Changed subscriber that
            // reads Packed sees the updated totals.
            vm.Apply(PackingPunnet.From(env));
            updatePacked();
            
            changedSubject.OnNext(env);
        }

        private void onIssueCountOverridden(PunnetCountViewModel vm)
        {
            // The event carries the change, not the new total: a count of 20 overridden to 26
            // issues 6, and overriding it to 15 issues -5.
            var diff = vm.Override - vm.Count;
            
            DateTime issuedAt;

            // Edits to today use the current clock. Edits to a past day use noon of that day,
            // stepped forward one second at a time past any time already used by this view model's
            // events; for example, if 12:00:00 and 12:00:01 exist, the new issue gets 12:00:02.
            if (WorkDate == DateTime.Today)
            {
                issuedAt = DateTime.Now;
            }
            else
            {
                var previousTimes = vm.Events.Select(a => a.IssuedAt).ToList();

                issuedAt = WorkDate.AddHours(12);

                while (previousTimes.Contains(issuedAt))
                {
                    issuedAt = issuedAt.AddSeconds(1);
                }
            }

            var ev = new PunnetsIssuedEvent(Guid.NewGuid(), EmployeeId, issuedAt, vm.PunnetTypeId, diff, locationId, null);
            var env = (Types.IEnvelope<Types.IYummyEvent>)ev.Envelop(currentOrg, currentUser, currentStation);

            vm.Apply(PackingPunnet.From(env));

            updatePacked();

            changedSubject.OnNext(env);
        }

        private void onCloseCountOverridden(PunnetCountViewModel vm)
        {
            var count = vm.Override;
            var closedAt = new DateTimeOffset(WorkDate.AddHours(23));

            var ev = new PunnetBalanceClosedEvent(Guid.NewGuid(), EmployeeId, closedAt, vm.PunnetTypeId, count, locationId);
            var env = (Types.IEnvelope<Types.IYummyEvent>)ev.Envelop(currentOrg, currentUser, currentStation);
            vm.Apply(PackingPunnet.From(env));
            updatePacked();

            changedSubject.OnNext(env);
        }

        /// <summary>
        /// Records a day with nothing packed. It refuses if any closing is positive or any issue is
        /// non-zero; otherwise it closes each punnet type at its opening count, so an opening of 4
        /// gets a closing of 4 and packed becomes 4 + 0 − 4 = 0.
        /// </summary>
        public Types.ResultMessage MarkAsAbsent()
        {
            if (Closings.Any(a => a.Count > 0))
            {
                return Types.ResultMessage.Fail("error: Closings have already been set.");
            }

            if (Issues.Any(a => a.Count != 0))
            {
                return Types.ResultMessage.Fail("error: Punnets have been issued.");
            }

            foreach (var openVM in Openings)
            {
                // Closings are matched to openings by PunnetTypeId here, not by index as in
                // getPacked.
                var closeVM = Closings.FirstOrDefault(a => a.PunnetTypeId == openVM.PunnetTypeId);

                // do this as its a check on count equal open balances
                var closedAt = new DateTimeOffset(WorkDate.AddHours(23));
                var ev = new PunnetBalanceClosedEvent(Guid.NewGuid(), EmployeeId, closedAt, closeVM.PunnetTypeId, openVM.Count, locationId);
                var env = (Types.IEnvelope<Types.IYummyEvent>)ev.Envelop(currentOrg, currentUser, currentStation);
                closeVM.Apply(PackingPunnet.From(env));

                changedSubject.OnNext(env);
            }

            // Packed is recomputed once, after all the closings, so Changed notifications sent
            // inside the loop still see the old Packed values.
            updatePacked();

            return Types.ResultMessage.Succeed("ok");
        }

        /// <summary>
        /// Preview for Quit: it checks the same conditions in the same order and returns the
        /// message describing what Quit would do, without writing any event.
        /// </summary>
        public Types.ResultMessage QuitTest()
        {
            if (Closings.Any(a => a.Count > 0))
            {
                return Types.ResultMessage.Succeed("Closings are set. They will be zeroed and then subtracted from Issued. Click again to confirm.");
            }

            if (Issues.Any(a => a.Count != 0))
            {
                return Types.ResultMessage.Fail("Punnets have been issued, no closing stock. Too confusing, do it yourself.");
            }

            return Types.ResultMessage.Succeed("Opening balances will be subtracted from Issued. Click again to confirm.");
        }

        public Types.ResultMessage Quit()
        {
            // With closings present, each punnet type gets an issue of minus its closing count and
            // then a new closing of 0. Example: opening 2, issued 30 and closing 5 produce an
            // issue of -5 and a closing of 0; packed stays 27 if issue events add into Count.
            if (Closings.Any(a => a.Count > 0))
            {
                foreach (var issueVM in Issues)
                {
                    var closeVM = Closings.FirstOrDefault(a => a.PunnetTypeId == issueVM.PunnetTypeId);

                    int quantity = -(closeVM.Count);
                    var issuedAt = new DateTimeOffset(WorkDate.AddHours(12));
                    var ev = new PunnetsIssuedEvent(Guid.NewGuid(), EmployeeId, issuedAt, closeVM.PunnetTypeId, quantity, locationId, null);
                    var env = (Types.IEnvelope<Types.IYummyEvent>)ev.Envelop(currentOrg, currentUser, currentStation);
                    issueVM.Apply(PackingPunnet.From(env));

                    changedSubject.OnNext(env);

                    var closedAt = new DateTimeOffset(WorkDate.AddHours(23));
                    var cev = new PunnetBalanceClosedEvent(Guid.NewGuid(), EmployeeId, closedAt, closeVM.PunnetTypeId, 0, locationId);
                    var cenv = (Types.IEnvelope<Types.IYummyEvent>)cev.Envelop(currentOrg, currentUser, currentStation);
                    closeVM.Apply(PackingPunnet.From(cenv));

                    changedSubject.OnNext(cenv);
                }
            }
            else
            {
                // With no positive closing, any non-zero issue is refused. Otherwise an opening of
                // 3 writes an issue of -3, giving packed 3 + (-3) − 0 = 0.
                if (Issues.Any(a => a.Count != 0) == true)
                {
                    return Types.ResultMessage.Fail("error: too confusing.");
                }

                // All issues are zero, and closings are empty.
                // Subtraact open belances from issues.
                // So, I start off with a punnet and give the punnet back at the end. 
                foreach (var issueVM in Issues)
                {
                    var openVM = Openings.FirstOrDefault(a => a.PunnetTypeId == issueVM.PunnetTypeId);

                    int quantity = -(openVM.Count);

                    var issuedAt = new DateTimeOffset(WorkDate.AddHours(12));
                    var ev = new PunnetsIssuedEvent(Guid.NewGuid(), EmployeeId, issuedAt, openVM.PunnetTypeId, quantity, locationId, null);
                    var env = (Types.IEnvelope<Types.IYummyEvent>)ev.Envelop(currentOrg, currentUser, currentStation);
                    issueVM.Apply(PackingPunnet.From(env));

                    changedSubject.OnNext(env);
                }
            }
            
            // Packed is recomputed once after all the events, so notifications sent inside the
            // loops come before the new totals.
            updatePacked();

            return Types.ResultMessage.Succeed("ok");
        }

        /// <summary>
        /// pissues holds one day's events for all packers, and previousCloses feed the opening view
        /// models. The result is a deferred Select, so each enumeration builds fresh day objects
        /// and repeats the filtering. The work date is the date of the first event's IssuedAt, so
        /// enumerating with an empty pissues and at least one packer throws.
        /// </summary>
        public static IEnumerable<PackerPunnetIssueDay> FromEvents(List.PunnetType[] punnetSet, IEnumerable<PackingPunnet> pissues, IEnumerable<PackingPunnet> previousCloses, IEnumerable<Performance.IPerfWorker> packers, string currentUser, string currentStation, string currentOrg, int locationId)
        {
            var openeds = pissues.Where(a => a.IsOpening());
            var issueds = pissues.Where(a => a.IsIssue());
            var closeds = pissues.Where(a => a.IsClosing());

            return packers.Select(packer =>
            {
                var packerOpeneds = openeds.Where(a => a.EmployeeId == packer.EmployeeId);
                var packerIssueds = issueds.Where(a => a.EmployeeId == packer.EmployeeId);
                var packerCloseds = closeds.Where(a => a.EmployeeId == packer.EmployeeId);
                var packerPreviousCloses = previousCloses.Where(a => a.EmployeeId == packer.EmployeeId);

                var openVMs = OpenBalanceViewModel.GetOpenings(packerOpeneds, packerPreviousCloses, punnetSet);
                var issueVMs = PunnetCountViewModel.GetIssues(packerIssueds, punnetSet);
                var closeVMs = PunnetCountViewModel.GetClosings(packerCloseds, punnetSet);
                var workDate = pissues.First().IssuedAt.Date;

                // The packer supplies the name fields and also serves as Perf, which ClockedOn and
                // ClockedOff read.
                return new PackerPunnetIssueDay(workDate, packer.EmployeeId, packer.EmployeeName, packer.EmployerName, openVMs, issueVMs, closeVMs, currentUser, currentStation, currentOrg, locationId, packer);
            });
        }
    }

    /// <summary>
    /// Holds one employee's list of (punnet type, count) pairs together with the latest period
    /// value seen for that employee.
    /// </summary>
    public class PackerTotal
    {
        public PackerTotal(int employeeId, IEnumerable<(int punnetTypeId, int punnetCount)> punnetPackTotals, DateTime lastWorkPeriod)
        {
            EmployeeId = employeeId;
            PunnetPackTotals = punnetPackTotals;
            LastWorkPeriod = lastWorkPeriod;
        }

        public int EmployeeId { get; private set; }
        public IEnumerable<(int punnetTypeId, int punnetCount)> PunnetPackTotals { get; private set; }
        public DateTime LastWorkPeriod { get; private set; }

        public static IEnumerable<PackerTotal> FromDatabase(IEnumerable<(int employeeId, int punnetTypeId, int punnetCount, DateTime page)> data)
        {
            var empGroups = data.GroupBy(d => d.employeeId);

            // Rows are grouped but not summed, so an employee with two rows for the same punnet
            // type keeps both pairs. LastWorkPeriod is the largest page value in the group.
            var packerTotals = empGroups.Select(g => new PackerTotal(g.Key, g.Select(a => (a.punnetTypeId, a.punnetCount)), g.Max(a => a.page))).ToArray();

            return packerTotals;
        }
    }
}
