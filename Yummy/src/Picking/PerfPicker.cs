/*
 * Holds one picker's performance for a session as a protobuf-serializable object: identity, pay
 * settings, work units, pick events and time records, with quantities, hours, rates and pay
 * derived from them on each read. Hours come from the time records, quantities and piece pay from
 * the work units, and per-hour rates divide one by the other. The Apply overloads change the
 * shared time records or the active flag in place. To split picks into timed segments, SetSession
 * must first supply a WorkSessionVM; GetPerformanceEventsRaw then groups nearby events and times
 * each group from a guessed start, and GetPerformanceEvents takes lunch out of the first group
 * after a guessed lunch start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Yummy.Performance;
using Yummy.Work;
using static System.Collections.Specialized.BitVector32;

namespace Yummy.Picking
{
    [ProtoBuf.ProtoContract()]
    public class PerfPicker : IPerfWorker
    {
        /// <summary>
        /// Not a ProtoMember, so it is not serialized; it stays null until SetSession is called,
        /// and GetPerformanceEventsRaw throws while it is null.
        /// </summary>
        private ISessionStats session = null;

        /// <summary>
        /// Parameterless constructor for protobuf deserialization; it starts the collections empty
        /// so that sums and Any calls work when the data holds no entries for them.
        /// </summary>
        private PerfPicker(){
            this.WorkUnits = new PerfWorkerUnit[]{};
            this.Events = new List<PickEventRecord>();
            Times = new List<WorkerTime>();
        }

        public PerfPicker(
            int employeeId, 
            string employeeName, 
            int contractorId, 
            int? recruiterId,
            string employerName, 
            PerfWorkerUnit[] workUnits, 
            IEnumerable<PickEventRecord> events, 
            IEnumerable<WorkerTime> times, 
            decimal payRateHourly, 
            decimal? rubbishKgs, 
            int numWarnings, 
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
            // Sorted here because SafestKgsPerHour takes First and Last of Events as the earliest
            // and latest pick.
            this.Events = events.OrderBy(a=>a.RecordedAt).ToList();
            this.Times = times;
            this.PayRateHourly = payRateHourly;
            this.RubbishKgs = rubbishKgs;
            this.NumWarnings = numWarnings;
            this.Experience = experience;
            this.CanPieceWork = canPieceWork;
            this.IsActive = isActive;
        }

        /// <summary>
        /// The ProtoMember numbers are the wire tags; changing or reusing one stops existing
        /// serialized data from reading back into the same property.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public int EmployeeId { get; private set; }
        [ProtoBuf.ProtoMember(2)]
        public string EmployeeName { get; private set; }
        [ProtoBuf.ProtoMember(3)]
        public int ContractorId { get; private set; }
        [ProtoBuf.ProtoMember(4)]
        public int? RecruiterId { get; private set; }
        [ProtoBuf.ProtoMember(5)]
        public string EmployerName { get; private set; }
        [ProtoBuf.ProtoMember(6)]
        public PerfWorkerUnit[] WorkUnits { get; private set; }
        [ProtoBuf.ProtoMember(7)]
        public IEnumerable<PickEventRecord> Events { get; private set; }
        [ProtoBuf.ProtoMember(8)]
        public IEnumerable<WorkerTime> Times { get; private set; }
        [ProtoBuf.ProtoMember(9)]
        public decimal PayRateHourly { get; private set; }
        [ProtoBuf.ProtoMember(10)]
        public decimal? RubbishKgs { get; private set; }
        [ProtoBuf.ProtoMember(11)]
        public int? NumWarnings { get; private set; }
        [ProtoBuf.ProtoMember(12)]
        public int? Experience { get; private set; }
        [ProtoBuf.ProtoMember(13)]
        public bool CanPieceWork { get; private set; }


        [ProtoBuf.ProtoMember(14)]
        public bool IsActive { get; private set; }


        private IPerfWorker ipw{ get{return this;} }

        [ProtoBuf.ProtoIgnore]
        public decimal? RubbishRatio { get{return Kgs == 0 ? null : RubbishKgs / Kgs; } }

        /// <summary>
        /// Kgs, OuterCount and InnerCount read pay variant ids 0, 1 and 2 through GetQty.
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public decimal Kgs{ get{ return GetQty(0); }}
        [ProtoBuf.ProtoIgnore]
        public decimal OuterCount{ get{  return GetQty(1); }}
        [ProtoBuf.ProtoIgnore]
        public decimal InnerCount{ get{  return GetQty(2); } }

        [ProtoBuf.ProtoIgnore]
        public decimal KgsPerHour{ get{ return ipw.HoursWorked <= 0 ? 0m : Kgs / (decimal)ipw.HoursWorked; }}
        [ProtoBuf.ProtoIgnore]
        public decimal OutersPerHour{ get{  return ipw.HoursWorked <= 0 ? 0m : OuterCount / (decimal)ipw.HoursWorked; }}
        [ProtoBuf.ProtoIgnore]
        public decimal InnersPerHour{ get{  return ipw.HoursWorked <= 0 ? 0m: InnerCount / (decimal)ipw.HoursWorked; } }

        public decimal PayableQty{ get {return WorkUnits.Sum(a=>a.PayableQty); } }        

        public decimal UnitsPerHour{ get{  return ipw.HoursWorked <= 0 ? 0 : PayableQty / (decimal)ipw.HoursWorked; } }
        
        /// <summary>
        /// Clocked hours minus the summed lunch hours, never below 0; for example 8.5 clocked with
        /// 0.5 lunch gives 8.
        /// </summary>
        public double HoursWorked{ get{  return Math.Max(0, HoursClocked - (double)LunchTime); } }
        public double HoursClocked{ get{  return calculateHoursClocked(); } }

        public decimal LunchTime{ get{ return Times.Sum(a=>a.LunchTime); } } 
        /// <summary>
        /// Needs at least one time record and positive worked hours, so a record whose lunch covers
        /// the whole span does not count.
        /// </summary>
        public bool HasValidTimeRecord { get { return Times.Count() > 0 && HoursWorked > 0; } }
        public bool HasAnyTimeRecord { get { return Times.Any(); } }
        public bool ClockedOn { get { return Times.Any(a=>a.ClockedOn); } }
        public bool ClockedOff { get { return Times.Any(a=>a.ClockedOff); } }

        /// <summary>
        /// True when any time record is not flagged as piecework, even if other records are.
        /// </summary>
        public bool IsPaidHourly { get{ return Times.Any(a=>!a.IsPiecework); }}

        public decimal PayIfPieceRate { get { return WorkUnits.Sum(a=>a.Pay); } }

        public decimal PayIfHourly { get { return(decimal)HoursWorked * this.PayRateHourly; } }

        /// <summary>
        /// Piece pay per worked hour; null when no positive hours were worked.
        /// </summary>
        public decimal? PieceValuePerHour{ get { return HoursWorked <= 0 ? null : (decimal?)PayIfPieceRate / (decimal)HoursWorked; }}

        /// <summary>
        /// Ratio of piece-rate pay to hourly pay; null when no payable units were logged or the
        /// hourly pay is zero.
        /// </summary>
        public decimal? ProductivityScore{ get { return UnitsPerHour <= 0 || PayIfHourly == 0 ? null : (decimal?)PayIfPieceRate / PayIfHourly; } }

        /// <summary>
        /// With no time records this is 0. Overlapping records are measured as one span from the
        /// earliest start to the latest finish, so shared time is not counted twice. Otherwise each
        /// record adds its own length, and records whose finish is not after their start are
        /// skipped.
        /// </summary>
        protected double calculateHoursClocked()
        {
            var times = this.Times;
            var events = GetEvents();

            if(!times.Any()){
                return 0;
            }else{
                if(IPerfWorker.hasOverlap( times )){
                    return (times.Max(a=> a.FinishedAt) - times.Min(a=> a.StartedAt)).TotalHours;
                }else{
                    return times.Where(a => a.StartedAt < a.FinishedAt)
                        .Sum(a => (a.FinishedAt - a.StartedAt).TotalHours);
                }
            }

        }

        public IEnumerable<IPerfEvent> GetEvents() 
        {
            return Events;
        }

        /// <summary>
        /// Adds up the Quantity of every pay variant whose PayById equals qtyVariant across all
        /// work units; a unit with null PayVariants adds 0.
        /// </summary>
        public decimal GetQty(int qtyVariant)
        {
            return this.WorkUnits.Sum(a=> a.PayVariants?.Where(pv=>pv.PayById == qtyVariant).Sum(v=>v.Quantity) ?? 0);
        }

        
        
        /// <summary>
        /// Replaces Events with an empty list, which leaves nothing for the pick-event methods
        /// below to work on.
        /// </summary>
        public void TrimEvents()
        {
            if(Events.Count() == 0){
                return;
            }

            Events = new List<PickEventRecord>();
        }

        public ISessionStats GetSession()
        {
            return this.session;
        }

        public void SetSession( ISessionStats sess )
        {
            this.session = sess;
        }

        

        public void SetTimes( IEnumerable<WorkerTime> times )
        {
            this.Times = times;
        }

        /// <summary>
        /// Each Apply overload below changes only the time records that carry a
        /// TimesheetConsolidatedId listed in the event's RecordIds, in place; records without an id
        /// are skipped.
        /// </summary>
        public void Apply( TimesheetPieceworkFlagFlippedEvent e )
        {
            var matchingTimes =  Times.Where(a=>a.TimesheetConsolidatedId != null);
            foreach(var time in matchingTimes){
                if(e.RecordIds.Contains(time.TimesheetConsolidatedId.Value)){
                    time.SetPieceworkFlag(e.IsPiecework);
                }
            }
        }

        public void Apply( SnappedOnEvent e )
        {
            var matchingTimes =  Times.Where(a=>a.TimesheetConsolidatedId != null);
            foreach(var time in matchingTimes){
                if(e.RecordIds.Contains(time.TimesheetConsolidatedId.Value)){
                    time.SetClockOn(e.StartTime);
                }
            }

        }

        public void Apply( SnappedOffEvent e )
        {
            var matchingTimes =  Times.Where(a=>a.TimesheetConsolidatedId != null);
            foreach(var time in matchingTimes){
                if(e.RecordIds.Contains(time.TimesheetConsolidatedId.Value)){
                    time.SetClockOff(e.FinishTime);
                }
            }

        }

        public void Apply( LunchSetEvent e )
        {
            var matchingTimes =  Times.Where(a=>a.TimesheetConsolidatedId != null);
            foreach(var time in matchingTimes){
                if(e.RecordIds.Contains(time.TimesheetConsolidatedId.Value)){
                    time.SetLunch( (decimal)e.LunchTime);
                }
            }

        }

        public void Apply( Yummy.Employees.EmployeeActivatedEvent msg ){
            this.IsActive = true;
        }


        public void Apply( Yummy.Employees.EmployeeDeactivatedEvent msg ){
            this.IsActive = false;
        }

        public override string ToString(){
            return $"{EmployeeId} {EmployeeName}";
        }

        /// <summary>
        /// Starts from the raw segments and passes LunchTime to SubtractHours on only the first
        /// segment recorded after the guessed lunch start. When no lunch start can be guessed, the
        /// segments are returned unchanged.
        /// </summary>
        public IEnumerable<PickEventPerformance> GetPerformanceEvents()
        {
            var output = new List<PickEventPerformance>(GetPerformanceEventsRaw());

            var maxLunchTime = GuessLunchStartTime();

            if(maxLunchTime != null){
                for(var i=0; i<output.Count; i++){

                    var a = output[i];

                    if(a.RecordedAt > maxLunchTime){
                        a.SubtractHours(this.LunchTime);

                        break;
                    }
                }
            }

            return output;
        }

        public IEnumerable<PickEventPerformance> GetPerformanceEventsRaw()
        {
            if(session == null){
                throw new Exception("you must set the session before getting performance events");
            }

            var sess = session as WorkSessionVM;
            if(sess == null){
                throw new Exception("unexpected session type");
            }

            // Unit stats from every contractor session; getUnit takes the first match by name and
            // throws if a pick names a unit absent from the session.
            var sessionunits = sess.ContractorSessions.Cast<PickSession>().SelectMany(a=>a.UnitStats).ToList();
            var getUnit = (string unitname) => sessionunits.First(a=>a.UnitName == unitname);

            var results = new List<PickEventPerformance>();

            var rawevents = Events.OrderBy(a=>a.RecordedAt).ToList();

            var runningRaws = new List<PickEventRecord>();

            // Stays at the default when there are no events, since GuessStartTime reads the first
            // event and cannot run on an empty list.
            var lastDateTime = rawevents.Count == 0 ? default(DateTime) : GuessStartTime();

            for(int i=0;i<rawevents.Count;i++)
            {
                var raw = rawevents[i];
                runningRaws.Add( raw );


                if(i == 0){
                    lastDateTime = GuessStartTime();
                }

                // A pick joins the next one when that pick is in the same block and no more than 5
                // minutes later. The gap is measured from each pick to the next, so picks at 9:00,
                // 9:03 and 9:07 form one segment stamped 9:07.
                if(i < rawevents.Count - 1 
                    && rawevents[i+1].RecordedAt <= raw.RecordedAt.AddMinutes(5) 
                    && rawevents[i+1].BlockId == raw.BlockId ){
                    continue;
                }

                // Within a segment, picks are grouped by unit name and detail so each unit and
                // detail pair gets one cost line.
                var duplicater = runningRaws
                    .GroupBy(r=> new { UnitName = r.UnitName, UnitDetail = r.UnitDetail })
                    .Select(g=> new { UnitName = g.Key.UnitName , UnitDetail = g.Key.UnitDetail , Events = g.ToArray() });

                results.Add(new PickEventPerformance( 
                    EmployeeId, 
                    raw.RecordedAt,
                    raw.BlockId,
                    raw.StationName,
                    (decimal)(raw.RecordedAt - lastDateTime).TotalHours,
                    duplicater.Select(a=> new PickUnitCost(
                        a.UnitName, 
                        a.UnitDetail,
                        getUnit(a.UnitName).PayableVariantName,
                        a.Events.Sum(b=>(decimal?)
                        (getUnit(b.UnitName).PayBy == Yummy.Performance.PayBy.KgsPicked ?             b.KgsPicked
                            : getUnit(b.UnitName).PayBy == Yummy.Performance.PayBy.OuterContainers ?  b.OuterCount
                            : getUnit(b.UnitName).PayBy == Yummy.Performance.PayBy.InnerContainers ?  b.InnerCount
                            : b.KgsPicked)??0),
                            a.Events.Sum(d=>(decimal?)d.KgsPicked)??0,
                            a.Events.Sum(e=>(decimal?)e.OuterCount)??0,
                            getUnit(a.UnitName).OuterContainerName,
                            a.Events.Sum(f=>(decimal?)f.InnerCount)??0,
                            getUnit(a.UnitName).InnerContainerName,
                            a.Events.First().IsRubbish,
                            null
                        )
                        ).ToArray()
                    )
                );

                lastDateTime = raw.RecordedAt;
                    
                // Cleared only after a segment is written, so picks skipped by the continue above
                // stay in runningRaws for the next segment.
                runningRaws.Clear();
            }

            return results;
        }

        /// <summary>
        /// Returns null without a time record that has lunch, without a usable kg rate, or without
        /// events.
        /// </summary>
        public DateTime? GuessLunchStartTime()
        {
            var lunchTime = this.Times.FirstOrDefault(a=>a.LunchTime > 0);

            if(lunchTime == null){
                return null;
            }

            var safestKgsPerHour = this.SafestKgsPerHour();

            if(safestKgsPerHour == null){
                return null;
            }

            var threshold = lunchTime.StartedAt;
            var value = safestKgsPerHour.Value;
            var highestDiff = 0m;

            var lowestIndex = -1;
            var highestIndex = -1;

            var rawevents = Events.OrderBy(a=>a.RecordedAt).ToList();

            if(rawevents.Count == 0){
                return null;
            }

            // Among picks at or after the lunch record's start, finds the one with the longest gap
            // since the previous pick. For example, picks at 10:00, 10:20, 11:10 and 11:25 with a
            // 10:00 threshold have the longest gap before 11:10, so lunch is taken to start at
            // 10:20.
            for(var i=0; i<rawevents.Count; i++){
                
                var ev = rawevents[i];

                if(ev.RecordedAt >= threshold && i >= 1){
                    var previous = rawevents[i-1].RecordedAt;

                    var diff = (decimal)(ev.RecordedAt - previous).TotalHours;

                    var kgsPerHour = diff == 0 ? value * 1000m : ev.KgsPicked / (decimal)diff;

                    if(kgsPerHour <= value){
                        lowestIndex = i;
                        value = kgsPerHour;
                    }

                    if(diff > highestDiff){
                        highestDiff = diff;
                        highestIndex = i;
                    }
                }
            }

            // Below 1 means no pick after the threshold had a gap greater than zero.
            if(highestIndex < 1){
                return null;
            }

            return rawevents[highestIndex-1].RecordedAt;
        }

        /// <summary>
        /// A single clocked-on time record gives its start directly. Otherwise the earliest time
        /// record start is used when it is more than a second before the first pick. Failing that,
        /// the start is worked back from the first pick's kgs at the safest rate, or 30 minutes
        /// before the first pick when there is no rate. The events must not be empty.
        /// </summary>
        public DateTime GuessStartTime()
        {
            if(Times.Count() == 1 && Times.First().ClockedOn)
            {
                return Times.First().StartedAt;
            }

            var rawevents = Events.OrderBy(a=>a.RecordedAt).ToList();
            var eventStart = rawevents[0].RecordedAt;

            if(Times.Any()){
                var firstStart = Times.Min(a=>a.StartedAt);

                if(eventStart > firstStart){
                    if((eventStart - firstStart).TotalSeconds > 1){
                        return firstStart;
                    }
                }
            }

            var safestKgsPerHour = this.SafestKgsPerHour();

            if(safestKgsPerHour == null || safestKgsPerHour.Value == 0){
                return eventStart.AddMinutes(-30);
            }

            // For example, 8 kg at 16 kg per hour puts the start 0.5 hours before the first pick.
            var firstHours = rawevents[0].KgsPicked / (decimal)safestKgsPerHour.Value;

            return eventStart.AddHours(-(double)firstHours);
        }

        /// <summary>
        /// Needs at least two picks. The first pick's kgs are left out because the time spent on it
        /// comes before the first timestamp. For example, picks at 9:00 (5 kg), 10:00 (10 kg) and
        /// 11:00 (12 kg) with 0.5 hours of lunch give 22 / 1.5, about 14.67 kg per hour. Null when
        /// the span minus lunch is not positive.
        /// </summary>
        public decimal? SafestKgsPerHour()
        {
            if(Events.Count() <= 1){
                return null;
            }

            var sumKgPicked = Events.Skip(1).Sum(a=>(decimal?)a.KgsPicked) ?? 0;
            var totalTime = (decimal)(Events.Last().RecordedAt - Events.First().RecordedAt).TotalHours - LunchTime;

            return totalTime <= 0 ? null : (decimal?)sumKgPicked / totalTime;
        }

    }
}
