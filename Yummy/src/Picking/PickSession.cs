/*
 * Describes one picking session: where and when it ran, who ran it, and the per-unit stats it was
 * paid on. Every total, rate and name below is recomputed from UnitStats on each read and marked
 * ignored for protobuf and JSON, so serialisers skip them, and none of them works with a null
 * UnitStats. Time changes arrive through Apply. The lunch length is held in a private field
 * reached through GetLunch and SetLunch.
 */
using Newtonsoft.Json;
using ProtoBuf;
using System;
using System.Linq;
using Yummy.List;
using Yummy.Performance;
using Yummy.Work;

namespace Yummy.Picking
{
	public class PickSession : ISessionStats
	{
		public PickSession(
			int? sessionId,
			string sessionTitle,
			DateTime workDate,
			string divisionCode,
			string divisionName,
			int locationId,
			string locationName,
			int activityId,
			string activityName,
			int? contractorId,
			string contractorName,
			PickSessionStatsUnit[] unitStats,
			int workerCount,
			DateTimeOffset startTime,
			DateTimeOffset? finishTime,
			bool isOngoing,
			WorkSourceTable table
			)
		{
			SessionId = sessionId;
			SessionTitle = sessionTitle;
			WorkDate = workDate;
			DivisionCode = divisionCode;
			DivisionName = divisionName;
			LocationId = locationId;
			LocationName = locationName;
			ActivityId = activityId;
			ActivityName = activityName;
			ContractorId = contractorId;
			ContractorName = contractorName;
			UnitStats = unitStats;
			WorkerCount = workerCount;
			StartTime = startTime;
			FinishTime = finishTime;
			IsOngoing = isOngoing;
			Table = table;
		}

		public int? SessionId { get; private set; }
		public string SessionTitle { get; set; }
		public DateTime WorkDate { get; private set; }
		public string DivisionCode { get; private set; }
		public string DivisionName { get; private set; }
		public int LocationId { get; private set; }
		public string LocationName { get; private set; }
		public int ActivityId { get; private set; }
		public string ActivityName { get; private set; }
		public int? ContractorId { get; private set; }
		public string ContractorName { get; private set; }
		public PickSessionStatsUnit[] UnitStats { get; private set; }
		/// <summary>
		/// Exposes the concrete unit array as the ISessionStatsUnit elements the interface asks
		/// for.
		/// </summary>
		public ISessionStatsUnit[] GetUnits() => UnitStats;
		public int WorkerCount { get; private set; }
		public DateTimeOffset StartTime { get; private set; }
		public DateTimeOffset? FinishTime { get; private set; }
		private double lunchHours;
		public bool IsOngoing { get; private set; }
		public WorkSourceTable Table { get; private set; }

		[ProtoIgnore, JsonIgnore]
		public decimal KgsPicked => UnitStats.Sum(a => a.KgsPicked);
		/// <summary>
		/// Picked kilos less rubbish, so 400 kg picked with 25 kg of rubbish gives 375.
		/// </summary>
		[ProtoIgnore, JsonIgnore]
		public decimal GoodKgs => KgsPicked - RubbishKgs;
		[ProtoIgnore, JsonIgnore]
		public decimal RubbishKgs => UnitStats.Sum(a => a.RubbishKgs);
		[ProtoIgnore, JsonIgnore]
		public decimal OuterCount => UnitStats.Sum(a => a.OuterCount);
		[ProtoIgnore, JsonIgnore]
		public decimal InnerCount => UnitStats.Sum(a => a.InnerCount);
		/// <summary>
		/// Cost per kilo, or null when nothing was weighed; 120 of cost over 400 kg gives 0.30. The
		/// outer and inner rates divide the same cost by their own counts.
		/// </summary>
		[ProtoIgnore, JsonIgnore]
		public decimal? KgRate => KgsPicked == 0 ? null : (Cost / KgsPicked);
		[ProtoIgnore, JsonIgnore]
		public decimal? OuterRate => OuterCount == 0 ? null : (Cost / OuterCount);
		[ProtoIgnore, JsonIgnore]
		public decimal? InnerRate => InnerCount == 0 ? null : (Cost / InnerCount);
		[ProtoIgnore, JsonIgnore]
		public decimal? Cost => UnitStats.Sum(a => a.Cost);
		/// <summary>
		/// True only when every unit has a rate; a session with no units counts as approved,
		/// because All is true on an empty sequence.
		/// </summary>
		[ProtoIgnore, JsonIgnore]
		public bool Approved => UnitStats.All(a => a.Rate.HasValue);
		/// <summary>
		/// Returns the outer container name whose units have the largest summed kilos, or null with
		/// no units. On a tie the group seen first in UnitStats wins, since GroupBy keeps
		/// first-appearance order and OrderByDescending is stable.
		/// </summary>
		[ProtoIgnore, JsonIgnore]
		public string? HeaviestOuterName =>
			UnitStats
				.GroupBy(u => u.OuterContainerName)
				.OrderByDescending(g => g.Sum(a => a.KgsPicked))
				.Select(g => new { Outer = g.Key, Kgs = g.Sum(a => a.KgsPicked)})
				.FirstOrDefault()?.Outer;
		[ProtoIgnore, JsonIgnore]
		public string? HeaviestInnerName =>
			UnitStats
				.GroupBy(u => u.InnerContainerName)
				.OrderByDescending(g => g.Sum(a => a.KgsPicked))
				.Select(g => new { Inner = g.Key, Kgs = g.Sum(a => a.KgsPicked) })
				.FirstOrDefault()?.Inner;

		[ProtoIgnore, JsonIgnore]
		public string? SessionDescription {
			get
			{
				// Avoids repeating a name that already contains the other: title "Row 3" with
				// activity "Picking" gives "Row 3 Picking", while the title "Picking Row 3" is
				// returned unchanged.
				return SessionTitle switch
				{
					null => ActivityName ?? "",
					_ when SessionTitle.Contains(ActivityName) => SessionTitle,
					_ when ActivityName.Contains(SessionTitle) => ActivityName,
					_ => SessionTitle + " " + ActivityName
				};
			}
		}

		/// <summary>
		/// Names the variant whose units carry the highest summed cost, so it reflects the basis
		/// most of the pay was earned on; null with no units.
		/// </summary>
		[ProtoIgnore, JsonIgnore]
		public string? PayableVariantName =>
			UnitStats
				.GroupBy(u => u.PayableVariantName)
				.OrderByDescending(g => g.Sum(a => a.Cost))
				.Select(g => new { Name = g.Key, Qty = g.Sum(a => a.PayableQty) })
				.FirstOrDefault()?.Name;

		[ProtoIgnore, JsonIgnore]
		public string? PayableVariantNamePlural => PunnetType.Pluralise(PayableVariantName);
		[ProtoIgnore, JsonIgnore]
		public decimal PayableQty
		{
			get
			{
				// Reads the winning name once, then sums payable quantities only from units paid
				// on that variant, so units paid another way add nothing.
				var payableVariantName = PayableVariantName;
				return UnitStats.Where(u => u.PayableVariantName == payableVariantName).Sum(a => a.PayableQty);
			}
		}

		/// <summary>
		/// Carries only the identifying fields; times, lunch, worker count and stats are not part
		/// of the vars.
		/// </summary>
		public WorkSessionVars GetVars() => new WorkSessionVars(SessionId, SessionTitle, WorkDate, DivisionCode, LocationId, ActivityId, Table);

		public double GetLunch() => lunchHours;
		public void SetLunch(double lunchHours) => this.lunchHours = lunchHours;

		/// <summary>
		/// Each value present in the message overwrites its field, and absent values leave their
		/// fields alone. Both times take the current start offset, so a new finish time uses the
		/// same offset as the start.
		/// </summary>
		public void Apply(SessionTimeSetEvent msg)
		{
			if (msg.StartTime.HasValue)
				StartTime = new DateTimeOffset(msg.StartTime.Value, StartTime.Offset);
			if (msg.FinishTime.HasValue)
				FinishTime = new DateTimeOffset(msg.FinishTime.Value, StartTime.Offset);
			if (msg.LunchTime.HasValue)
				lunchHours = msg.LunchTime.Value;
		}
	}
}
