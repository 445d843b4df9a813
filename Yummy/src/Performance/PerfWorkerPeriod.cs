/*
 * Combines several IPerfWorker records for one employee into a single worker view. The constructor
 * rejects an empty list or mixed employees and takes identity and pay rate from the first record.
 * It concatenates units, events and times, and sums or ANDs each per-record figure once. Rates and
 * the productivity score are then derived from those totals, so they are weighted by hours and pay
 * rather than averaged per record. Apart from the session, only the activation events change a
 * value here after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Employees;
using Yummy.Work;

namespace Yummy.Performance
{
    public class PerfWorkerPeriod : IPerfWorkerPeriod, IPerfWorker
    {
        private IEnumerable<IPerfWorker> perfs;

        public PerfWorkerPeriod(IEnumerable<IPerfWorker> perfs)
        {
            // Both checks run first, so the First() calls below always have a record and every
            // identity field belongs to one employee.
            if(perfs.Count() == 0) { throw new ArgumentException("perf list cannot be empty for a PerfWorkerPeriod"); }
            if (perfs.Select(a => a.EmployeeId).Distinct().Count() != 1) { throw new ArgumentException("one employee per PerfWorkerPeriod only"); }

            this.perfs = perfs;

            // Name, contractor, recruiter, employer, pay rate, warnings, experience, piece-work
            // ability and active state come from the first record only. Differing values in later
            // records are not reflected.
            this.EmployeeId = perfs.First().EmployeeId;
            this.EmployeeName = perfs.First().EmployeeName;
            this.ContractorId = perfs.First().ContractorId;
            this.RecruiterId = perfs.First().RecruiterId;
            this.EmployerName = perfs.First().EmployerName;
            this.WorkUnits = perfs.SelectMany(a => a.WorkUnits).ToArray();
            this.Events = perfs.SelectMany(a => a.GetEvents()).ToArray();
            this.Times = perfs.SelectMany(a => a.Times).ToArray();
            this.PayRateHourly = perfs.First().PayRateHourly;
            this.NumWarnings = perfs.First().NumWarnings;
            this.Experience = perfs.First().Experience;
            this.CanPieceWork = perfs.First().CanPieceWork;
            this.IsActive = perfs.First().IsActive;

            this.HoursWorked = perfs.Sum(a => a.HoursWorked);
            // Each record's own HoursClocked is summed, so overlap handling happens within a
            // record and times from different records are not checked against each other.
            this.HoursClocked = perfs.Sum(a => a.HoursClocked);
            this.LunchTime = perfs.Sum(a => a.LunchTime);
            // These flags need every record to agree. One hourly record among piecework ones
            // leaves IsPaidHourly false here, whereas for a single worker one hourly time record
            // makes it true.
            this.HasValidTimeRecord = perfs.All(a => a.HasValidTimeRecord);
            this.ClockedOn = perfs.All(a => a.ClockedOn);
            this.ClockedOff = perfs.All(a => a.ClockedOff);
            this.IsPaidHourly = perfs.All(a => a.IsPaidHourly);
            this.PayIfPieceRate = perfs.Sum(a => a.PayIfPieceRate);
            this.PayIfHourly = perfs.Sum(a => a.PayIfHourly);

            this.PayableQty = perfs.Sum(a => a.PayableQty);

            // Counts the records failing HasValidTimeRecord, showing how many made the combined
            // flag false.
            this.InvalidTimeRecordCount = perfs.Count(a => a.HasValidTimeRecord == false);
        }

        public int EmployeeId { get; private set; }
        public string EmployeeName { get; private set; }
        public int ContractorId { get;  private set; }
        public int? RecruiterId { get;  private set; }
        public string EmployerName { get; private set; }
        public PerfWorkerUnit[] WorkUnits { get; private set; }
        public IEnumerable<IPerfEvent> Events { get; private set; }
        public IEnumerable<WorkerTime> Times { get; private set; }
        public decimal PayRateHourly { get; private set; }
        public int? NumWarnings { get; private set; }
        public int? Experience { get; private set; }
        public bool CanPieceWork { get; private set; }
        public bool IsActive { get; private set; }
        public double HoursWorked { get; private set; }
        public double HoursClocked { get; private set; }
        public decimal LunchTime { get; private set; }
        public bool HasValidTimeRecord { get; private set; }
        public bool ClockedOn { get; private set; }
        public bool ClockedOff { get; private set; }
        public bool IsPaidHourly { get; private set; }
        public decimal PayIfPieceRate { get; private set; }
        public decimal PayIfHourly { get; private set; }
        public decimal PayableQty { get; private set; }

        public decimal UnitsPerHour
        {
            get
            {
                if (this.HoursWorked > 0)
                {
                    return this.PayableQty / (decimal)this.HoursWorked;
                }
                return 0;
            }
        }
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
                // Uses the summed totals: piece 100 over hourly 100 plus piece 300 over hourly 200
                // scores 400/300 ≈ 1.33, not the per-record average of 1.25.
                if (UnitsPerHour > 0 && PayIfHourly != 0)
                {
                    return PayIfPieceRate / PayIfHourly;
                }
                return null;
            }
        }

        public int InvalidTimeRecordCount { get; private set; }

        public IEnumerable<IPerfWorker> PerfWorkers => this.perfs;

        public IEnumerable<IPerfEvent> GetEvents()
        {
            return this.Events;
        }

        public decimal GetQty(int qtyVariant)
        {
            // Sums matching pay-variant quantities over the units of every record, with null
            // PayVariants counting as 0.
            return this.WorkUnits.Sum(a => a.PayVariants?.Where(pv => pv.PayById == qtyVariant).Sum(v => v.Quantity) ?? 0);
        }

        public bool DoTimesOverlap()
        {
            // True when any record reports its own times overlapping. Overlap between different
            // records is not checked here.
            return this.perfs.Any(a => a.DoTimesOverlap());
        }

        /// <summary>
        /// Held only on this combined view and not passed on to the contained records.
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
        }

        public void Apply(TimesheetPieceworkFlagFlippedEvent e)
        {
        }

        public void Apply(SnappedOnEvent msg)
        {
        }

        public void Apply(SnappedOffEvent msg)
        {
        }

        public void Apply(LunchSetEvent msg)
        {
        }

        public void Apply(EmployeeActivatedEvent msg)
        {
            IsActive = true;
        }

        public void Apply(EmployeeDeactivatedEvent msg)
        {
            IsActive = false;
        }
    }

}
