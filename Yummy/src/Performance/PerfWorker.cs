/*
 * Holds one employee's work for a period as protobuf-serialized state, and derives hours, output
 * rates and pay from it. Clocked hours come from the time records, net of lunch. They feed the
 * per-hour figures, hourly pay and the productivity ratio of piece pay to hourly pay. None of the
 * derived figures is cached, so changes the Apply methods make to time records or to the active
 * flag show on the next read. The session reference is held only in memory and is not serialized.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Employees;
using Yummy.Work;


namespace Yummy.Performance
{
    [ProtoContract]
    public class PerfWorker : IPerfWorker
    {
        /// <summary>
        /// Parameterless constructor for protobuf-net, which builds the object and then fills the
        /// tagged members. The empty collections keep the sums working when a message carries no
        /// units, events or times.
        /// </summary>
        private PerfWorker()
        {
            WorkUnits = new PerfWorkerUnit[0];
            Events = new List<PerfEventRecord>();
            Times = new List<WorkerTime>();
        }

        public PerfWorker(
                int employeeId,
                string employeeName,
                int contractorId,
                int? recruiterId,
                string employerName,
                PerfWorkerUnit[] workUnits,
                IEnumerable<PerfEventRecord> events,
                IEnumerable<WorkerTime> times,
                decimal payRateHourly,
                int? numWarnings,
                int? experience,
                bool canPieceWork,
                bool isActive
            )
        {
            this.EmployeeId = employeeId;
            this.EmployeeName = employeeName;
            this.ContractorId = contractorId;
            this.RecruiterId = recruiterId;
            this.EmployerName = employerName;
            this.WorkUnits = workUnits;
            // Events are stored sorted by RecordedAt, so GetEvents returns them in time order.
            this.Events = events.OrderBy(a => a.RecordedAt).ToList();
            this.Times = times;
            this.PayRateHourly = payRateHourly;
            this.NumWarnings = numWarnings;
            this.Experience = experience;
            this.CanPieceWork = canPieceWork;
            this.IsActive = isActive;
        }

        /// <summary>
        /// Tag numbers identify fields in the serialized data, so changing or reusing one stops
        /// previously stored messages from reading back correctly.
        /// </summary>
        [ProtoMember(1)]
        public int EmployeeId { get; private set; }
        [ProtoMember(2)]
        public string EmployeeName { get; private set; }
        [ProtoMember(3)]
        public int ContractorId { get; private set; }
        [ProtoMember(4)]
        public int? RecruiterId { get; private set; }
        [ProtoMember(5)]
        public string EmployerName { get; private set; }
        [ProtoMember(6)]
        public PerfWorkerUnit[] WorkUnits { get; private set; }
        [ProtoMember(7)]
        public IEnumerable<PerfEventRecord> Events { get; private set; }
        [ProtoMember(8)]
        public IEnumerable<WorkerTime> Times { get; private set; }
        [ProtoMember(9)]
        public decimal PayRateHourly { get; private set; }
        [ProtoMember(10)]
        public int? NumWarnings { get; private set; }
        [ProtoMember(11)]
        public int? Experience { get; private set; }
        [ProtoMember(12)]
        public bool CanPieceWork { get; private set; }
        [ProtoMember(13)]
        public bool IsActive { get; private set; }

        public decimal PayableQty => WorkUnits.Sum(a => a.PayableQty);

        public decimal UnitsPerHour
        {
            get
            {
                // Example: 120 payable units over 8 worked hours gives 15. With no worked hours
                // the rate is 0 instead of a division by zero.
                if (HoursWorked > 0)
                {
                    return PayableQty / (decimal)HoursWorked;
                }
                return 0;
            }
        }

        public double HoursWorked
        {
            get
            {
                // LunchTime is subtracted as hours: 8.5 clocked with 0.5 lunch gives 8.0. A lunch
                // longer than the clocked time is clamped to 0.
                var h = this.HoursClocked - (double)this.LunchTime;

                return h >= 0 ? h : 0;
            }
        }

        public double HoursClocked
        {
            get
            {
                return this.calculateHoursClocked();
            }
        }

        public decimal LunchTime => this.Times.Sum(a => a.LunchTime);

        /// <summary>
        /// False with no time records. Otherwise true only when net hours are positive, so a record
        /// whose lunch covers the whole shift counts as invalid.
        /// </summary>
        public bool HasValidTimeRecord => this.Times.Count() == 0 ? false : HoursWorked > 0;

        public bool HasAnyTimeRecord => this.Times.Any();

        public bool ClockedOn => this.Times.Any(a => a.ClockedOn);

        public bool ClockedOff => this.Times.Any(a => a.ClockedOff);

        /// <summary>
        /// True when any time record is not piecework, so one hourly record marks the whole worker
        /// as hourly.
        /// </summary>
        public bool IsPaidHourly => this.Times.Any(a => !a.IsPiecework);

        public decimal PayIfPieceRate => this.WorkUnits.Sum(a => a.Pay);

        public decimal PayIfHourly => (decimal)HoursWorked * PayRateHourly;

        public decimal? PieceValuePerHour
        {
            get
            {
                if (HoursWorked > 0)
                {
                    return PayIfPieceRate / (decimal)HoursWorked;
                }
                return null;
            }
        }

        public decimal? ProductivityScore
        {
            get
            {
                // Piece pay divided by hourly pay: 180 of piece pay against 8 hours at 20 (160)
                // scores 1.125. Null when there is no output or hourly pay is zero.
                if (UnitsPerHour > 0 && PayIfHourly != 0)
                {
                    return PayIfPieceRate / PayIfHourly;
                }
                return null;
            }
        }

        protected double calculateHoursClocked()
        {
            var times = this.Times;

            var events = this.GetEvents();

            if (!times.Any())
            {
                return 0;
            }

            // Overlapping records are measured as one span from the earliest start to the latest
            // finish. For example, 08:00–12:00 and 11:00–15:00 give 7 hours rather than 8, and any
            // gap inside that span is counted too.
            if (IPerfWorker.hasOverlap(times))
            {
                // Take into account overlapping shifts
                return (times.Max(a => a.FinishedAt) - times.Min(a => a.StartedAt)).TotalHours;
            }
            else
            {
                // Without overlap each record's length is summed, and records whose start is not
                // before their finish are skipped. For example, 08:00–12:00 plus 13:00–17:00 gives
                // 8.
                return times.Where(a => a.StartedAt < a.FinishedAt).Sum(a => (a.FinishedAt - a.StartedAt).TotalHours);
            }
        }

        public IEnumerable<IPerfEvent> GetEvents()
        {
            return this.Events;
        }

        public decimal GetQty(int qtyVariant)
        {
            // Over every unit, adds up the Quantity of pay variants whose PayById equals
            // qtyVariant. A unit with null PayVariants contributes 0.
            return this.WorkUnits.Sum(a => a.PayVariants?.Where(pv => pv.PayById == qtyVariant).Sum(v => v.Quantity) ?? 0);
        }

        public void TrimEvents()
        {
            // Returns early when already empty, so no new list is allocated.
            if (this.Events.Count() == 0) { return; }

            this.Events = new List<PerfEventRecord>();
        }

        /// <summary>
        /// Not a tagged member, so it is lost through serialization and must be set again with
        /// SetSession.
        /// </summary>
        ISessionStats session;

        public ISessionStats GetSession()
        {
            return this.session;
        }

        public void SetSession(ISessionStats sess)
        {
            this.session = sess;
        }

        public void SetTimes(IEnumerable<WorkerTime> times)
        {
            Times = times;
        }

        /// <summary>
        /// Only time records that carry a TimesheetConsolidatedId listed in e.RecordIds are
        /// changed, and records without an id are left alone. The three timesheet events below
        /// match records the same way.
        /// </summary>
        public void Apply(TimesheetPieceworkFlagFlippedEvent e)
        {
            foreach (var t in Times.Where(a => a.TimesheetConsolidatedId.HasValue))
            {
                if (e.RecordIds.Contains(t.TimesheetConsolidatedId.Value))
                {
                    t.SetPieceworkFlag(e.IsPiecework);
                }
            }
        }

        public void Apply(SnappedOnEvent e)
        {
            foreach (var t in Times.Where(a => a.TimesheetConsolidatedId.HasValue))
            {
                if (e.RecordIds.Contains(t.TimesheetConsolidatedId.Value))
                {
                    // A new start or finish changes HoursClocked and every figure derived from it.
                    t.SetClockOn(e.StartTime);
                }
            }
        }

        public void Apply(SnappedOffEvent e)
        {
            foreach (var t in Times.Where(a => a.TimesheetConsolidatedId.HasValue))
            {
                if (e.RecordIds.Contains(t.TimesheetConsolidatedId.Value))
                {
                    t.SetClockOff(e.FinishTime);
                }
            }
        }

        public void Apply(LunchSetEvent e)
        {
            foreach (var t in Times.Where(a => a.TimesheetConsolidatedId.HasValue))
            {
                if (e.RecordIds.Contains(t.TimesheetConsolidatedId.Value))
                {
                    // The new lunch lowers HoursWorked by its length on the next read.
                    t.SetLunch((decimal)e.LunchTime);
                }
            }
        }

        public void Apply(EmployeeActivatedEvent msg)
        {
            IsActive = true;
        }

        public void Apply(EmployeeDeactivatedEvent msg)
        {
            IsActive = false;
        }

        public override string ToString()
        {
            return $"{EmployeeId} {EmployeeName}";
        }
    }
}
