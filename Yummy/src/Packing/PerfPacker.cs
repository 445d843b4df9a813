/*
 * Holds one packer's performance: work units with paid quantities, pack events, time records,
 * waste records and pay settings. Every derived figure, such as kilograms, counts, hours, rates,
 * both pay amounts and the productivity score, is recomputed from these collections on each read.
 * The Apply methods change the shared time records in place when timesheet events name their
 * consolidated ids, and activation events toggle IsActive. ToPerfWorker converts the packer to a
 * general PerfWorker.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ProtoBuf;
using Yummy.Employees;
using Yummy.Performance;
using Yummy.Work;

namespace Yummy.Packing;

/// <summary>
/// Packing performance of a single worker, implementing <see cref="IPerfWorker"/>.
///
/// Adds the packing-specific <see cref="WasteKgs"/> property, <see cref="Kgs"/>, <see cref="OuterCount"/>,
/// <see cref="InnerCount"/>, and the publicly exposed Apply methods. It can be converted
/// with <see cref="ToPerfWorker"/>.
/// </summary>
[ProtoContract]
public class PerfPacker:IPerfWorker
{		
    /// <summary>
    /// Used for deserialization. Starting with empty collections means the sums and Any checks see
    /// empty input rather than null when the data lacks a collection.
    /// </summary>
    PerfPacker() { 
        WorkUnits=Array.Empty<PerfWorkerUnit>();
        Events=new List<PackEventRecord>();
        Times=new List<WorkerTime>();
        WasteRecords = new List<PackWastePerfRecord>();
    }
	public PerfPacker(
		int employeeId,
		string employeeName,
		int contractorId,
		int? recruiterId,
		string employerName,
		PerfWorkerUnit[] workUnits,
		IEnumerable<PackEventRecord> events,
		IEnumerable<WorkerTime> times,
		IEnumerable<PackWastePerfRecord> wasteRecords,
		decimal payRateHourly,
		decimal? recentPackSpeed,
		int numWarnings,
		int? experience,
		bool canPieceWork,
		bool isActive
    ) {
		EmployeeId = employeeId;
		EmployeeName = employeeName;
		ContractorId = contractorId;
		RecruiterId = recruiterId;
		EmployerName = employerName;

		WorkUnits = workUnits;

		// Make sure events are ordered chronologically
		var evts = new  List<PackEventRecord>();
		// OrderBy is stable, so events with equal RecordedAt keep their input order.
		evts.AddRange(events.OrderBy(a=>a.RecordedAt));
		Events = evts.AsReadOnly();

		Times = times;
		WasteRecords = wasteRecords;
		PayRateHourly = payRateHourly;
        RecentPackSpeed = recentPackSpeed;
		NumWarnings = numWarnings;
		Experience = experience;
		CanPieceWork = canPieceWork;
		IsActive = isActive;
	}

	[ProtoMember(1)] public int EmployeeId { get; private set; }
	[ProtoMember(2)] public string EmployeeName { get; private set; }
	[ProtoMember(3)] public int ContractorId { get; private set; }
	[ProtoMember(4)] public int? RecruiterId { get; private set; }
	[ProtoMember(5)] public string EmployerName { get; private set; }
	[ProtoMember(6)] public PerfWorkerUnit[] WorkUnits { get; private set; }
	[ProtoMember(7)] public IEnumerable<PackEventRecord> Events { get; private set; }
	[ProtoMember(8)] public IEnumerable<WorkerTime> Times { get; private set; }
	/// <summary>
	/// Tag 15 is declared out of numeric order. Only the tag number matters on the wire.
	/// </summary>
	[ProtoMember(15)] public IEnumerable<PackWastePerfRecord> WasteRecords { get; private set; }

	[ProtoMember(9)] public decimal PayRateHourly { get; private set; }
	[ProtoMember(10)] public decimal? RecentPackSpeed { get; private set; }
	[ProtoMember(11)] public int? NumWarnings { get; private set; }
	[ProtoMember(12)] public int? Experience { get; private set; }
	[ProtoMember(13)] public bool CanPieceWork { get; private set; }
	[ProtoMember(14)] public bool IsActive { get; private set; }


	/// <summary>
	/// Kilograms, outer counts and inner counts are the quantities of pay variants with PayById 0,
	/// 1 and 2 respectively, as read by GetQty.
	/// </summary>
	[ProtoIgnore] public decimal Kgs=>GetQty(0);
	[ProtoIgnore] public decimal OuterCount=>GetQty(1);
	[ProtoIgnore] public decimal InnerCount=>GetQty(2);
	[ProtoIgnore] public decimal WasteKgs=>(decimal)WasteRecords.Sum(a=>a.NetWeight);
	/// <summary>
	/// Returns null when Kgs is 0 to avoid dividing by zero. For example, 5 waste kg over 200 kg
	/// packed gives 0.025.
	/// </summary>
	[ProtoIgnore] public decimal? RubbishRatio=>Kgs==0?null:WasteKgs/Kgs;

	/// <summary>
	/// Each rate is 0 when no hours were worked. For example, 120 kg over 8 hours gives 15.
	/// </summary>
	[ProtoIgnore] public decimal KgsPerHour=>ithis.HoursWorked> 0 ? Kgs / (decimal)ithis.HoursWorked : 0;
	[ProtoIgnore] public decimal OutersPerHour=>ithis.HoursWorked> 0 ? OuterCount / (decimal)ithis.HoursWorked : 0;
	[ProtoIgnore] public decimal InnersPerHour=>ithis.HoursWorked> 0 ? InnerCount / (decimal)ithis.HoursWorked : 0;


	[ProtoIgnore] IPerfWorker ithis=>this;
    public decimal PayableQty => WorkUnits.Sum(a=>a.PayableQty);
    public decimal UnitsPerHour=>HoursWorked>0?PayableQty/(decimal)HoursWorked:0M;
    public double HoursWorked
    {
        get
        {
            // Subtracts lunch from clocked hours and clamps the result at zero. For example, 8.5
            // clocked with 0.5 lunch gives 8, and lunch longer than the clocked time gives 0.
            var time = HoursClocked - (double)LunchTime;
            return time < 0 ? 0 : time;
        }
    }
    public double HoursClocked=>calculateHoursClocked();
    public decimal LunchTime => Times.Sum(a=>a.LunchTime);
    public bool HasValidTimeRecord=> Times.Count()>0 && HoursWorked>0;
    public bool HasAnyTimeRecord=> Times.Any();
    public bool ClockedOn=>Times.Any(a=>a.ClockedOn);
    public bool ClockedOff =>Times.Any(a=>a.ClockedOff);
    /// <summary>
    /// True as soon as any single time record is not flagged as piecework.
    /// </summary>
    public bool IsPaidHourly=>Times.Any(a=>a.IsPiecework==false);
    public decimal PayIfPieceRate=>WorkUnits.Sum(a=>a.Pay);
    public decimal PayIfHourly=>(decimal)HoursWorked* PayRateHourly;
    public decimal? PieceValuePerHour => HoursWorked > 0 ? PayIfPieceRate / (decimal)HoursWorked : null;
    /// <summary>
    /// Relative productivity measure.  
    /// < 1 =  time worked earned more as an hourly wage than piecework
    /// > 1 = time worked earned more as piecework than hourly wage
    /// 1 = equal
    /// 0 or less from an error
    /// </summary>
    public decimal? ProductivityScore => UnitsPerHour > 0 && PayIfHourly != 0 ? PayIfPieceRate / PayIfHourly : null;

    /// <summary>
    /// Returns 0 with no records. When records overlap, it uses the span from the earliest start to
    /// the latest finish, so 7–12 and 11–16 give 9 hours. Otherwise it sums each record's duration,
    /// so 7–11 and 12–16 give 8 hours. Records whose finish is not after their start add nothing.
    /// </summary>
    double calculateHoursClocked()
    {
        var times = Times;
        
        // No time records - nothing clocked
        if (!times.Any())
        {
            return 0;
        }
        
        // Overlap prevents intelligent calculation - use the outer bounds
        if (IPerfWorker.hasOverlap(times))
        {
            var min = times.Min(a => a.StartedAt);
            var max = times.Max(a => a.FinishedAt);
            return (max - min).TotalHours;
        }

        // return time periods day based
        return times.Where(a=>a.StartedAt<a.FinishedAt).Sum(a=>(a.FinishedAt-a.StartedAt).TotalHours);
    }

	public IEnumerable<IPerfEvent> GetEvents()=>Events;

	/// <summary>
	/// Sums the quantities of every pay variant with the given PayById across all work units. A
	/// unit whose PayVariants is null adds 0.
	/// </summary>
	public decimal GetQty(int qtyVariant)
	{
		return WorkUnits.Sum(a=>
			a.PayVariants?.Where(pv=>pv.PayById==qtyVariant).Sum(v => v.Quantity) ?? 0);
	}

	/// <summary>
	/// clears the event cache for when it is no longer needed. Calling this is optional to free memory.
	/// </summary>
	public void TrimEvents(){
		// After trimming, GetEvents returns nothing and ToPerfWorker carries no events.
		if(Events.Count()==0) return;
		Events=new List<PackEventRecord>();
	}

	/// <summary>
	/// Has no ProtoMember, so the session is lost on serialization and must be set again with
	/// SetSession.
	/// </summary>
	ISessionStats session;
	public ISessionStats GetSession() => session;
	public void SetSession(ISessionStats sess)=>session=sess;
	public void SetTimes(IEnumerable<WorkerTime> times)=>this.Times=times;
	/// <summary>
	/// Only time records that have a consolidated id can match, and matching records are changed in
	/// place. The same pattern applies to the snap and lunch events below.
	/// </summary>
	public void Apply(TimesheetPieceworkFlagFlippedEvent e) {
		foreach(var rec in Times.Where(a=>a.TimesheetConsolidatedId!=null))
			if(e.RecordIds.Contains(rec.TimesheetConsolidatedId!.Value))
				rec.SetPieceworkFlag(e.IsPiecework);
	}

	public void Apply(SnappedOnEvent e) {
		foreach(var rec in Times.Where(a=>a.TimesheetConsolidatedId!=null))
			if(e.RecordIds.Contains(rec.TimesheetConsolidatedId!.Value))
				rec.SetClockOn(e.StartTime);
	}
	public void Apply(SnappedOffEvent e) {
		foreach(var rec in Times.Where(a=>a.TimesheetConsolidatedId!=null))
			if(e.RecordIds.Contains(rec.TimesheetConsolidatedId!.Value))
				rec.SetClockOff(e.FinishTime);
	}
	public void Apply(LunchSetEvent e) {
		foreach(var rec in Times.Where(a=>a.TimesheetConsolidatedId!=null))
			if(e.RecordIds.Contains(rec.TimesheetConsolidatedId!.Value))
				rec.SetLunch((decimal)e.LunchTime);
	}
	public void Apply(EmployeeActivatedEvent msg) {
		IsActive=true;
	}
	public void Apply(EmployeeDeactivatedEvent msg) {
		IsActive=false;
	}

	public override string ToString() => $"{EmployeeId} {EmployeeName}";

	/// <summary>
	/// Each pack event is converted with ToPerfEvent. WasteRecords and RecentPackSpeed are not
	/// passed to the PerfWorker.
	/// </summary>
	public PerfWorker ToPerfWorker() => new(
		EmployeeId, EmployeeName, ContractorId, RecruiterId, EmployerName,
		WorkUnits, Events.Select(a=>a.ToPerfEvent()).ToList(),
		Times, PayRateHourly, NumWarnings, Experience, CanPieceWork, IsActive);
}
