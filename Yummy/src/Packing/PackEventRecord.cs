using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using Yummy.Performance;

namespace Yummy.Packing
{
	/// <summary>
	/// Record of a packer's performance
	/// </summary>
	[ProtoContract]
	public class PackEventRecord : IPerfEvent, IPieceOfWork
	{
		/// <summary>
		/// For serializer
		/// </summary>
		PackEventRecord()
		{
			// protobuf-net may skip the constructor and leave an empty list for Quantities when
			// none are serialized, so the derived totals never see null.
			Quantities = new List<QuantityVariant>();
		}

		/// <summary>
		/// Record of a packer's performance for this event
		/// </summary>
		/// <param name="recordId">order link. always set at 0 at scan-time</param>
		/// <param name="recordedAt">timestamp</param>
		/// <param name="unitId">weigh station id number</param>
		/// <param name="unitName">weigh station long name</param>
		/// <param name="unitDetail">weigh station short name, also group of scales at the weigh station</param>
		/// <param name="isOpen">The weighing session was session-opened</param>
		/// <param name="isClose">The weighing was session-closed</param>
		public PackEventRecord(int recordId, DateTime recordedAt, int unitId, string unitName, string? unitDetail, IEnumerable<QuantityVariant> quantities, string stationName, bool isOpen, bool isClose, WorkSourceTable table)
		{
			RecordId = recordId;
			RecordedAt = recordedAt;
			UnitId = unitId;
			UnitName = unitName;
			UnitDetail = unitDetail;
			Quantities = quantities;
			StationName = stationName;
			IsOpen = isOpen;
			IsClose = isClose;
			Table = table;
		}

		/// <summary>
		/// order link. always set at 0 at scan-time
		/// </summary>
		[ProtoMember(1)]
		public int RecordId { get; private set; }

        /// <summary>
        /// timestamp
        /// </summary>
        [ProtoMember(2)]
		public DateTime RecordedAt { get; private set; }

		/// <summary>
		/// weigh station id number
		/// </summary>
		[ProtoMember(3)]
		public int UnitId { get; private set; }

		/// <summary>
		/// weigh station long name
		/// </summary>
		[ProtoMember(4)]
		public string UnitName { get; private set; }

        /// <summary>
        /// weigh station short name, also group of scales at the weigh station
        /// </summary>
        [ProtoMember(5)]
		public string? UnitDetail { get; private set; }

		/// <summary>
		/// Each quantity's PayById decides which total it falls into: 0 for kg, 1 for outer count,
		/// 2 for inner count.
		/// </summary>
		[ProtoMember(6)]
		public IEnumerable<QuantityVariant> Quantities { get; private set; }

        [ProtoMember(7)]
		public string StationName { get; private set; }

		/// <summary>
		/// The weighing session was session-opened
		/// </summary>
		[ProtoMember(8)]
		public bool IsOpen { get; private set; }

		/// <summary>
		/// The weighing was session-closed
		/// </summary>
		[ProtoMember(9)]
		public bool IsClose { get; private set; }

		/// <summary>
		/// Member number 20 is part of the wire format. Changing any ProtoMember number breaks
		/// reading of records already serialized.
		/// </summary>
		[ProtoMember(20)]
		public WorkSourceTable Table { get; private set; }

		/// <summary>
		/// Computed from Quantities, so it isn't serialized; the same applies to the counts below.
		/// </summary>
		[ProtoIgnore]
		public decimal KgsPacked => Quantities.Where(a => a.PayById == 0).Sum(a => a.Quantity);

		[ProtoIgnore]
		public decimal OuterCount => Quantities.Where(a => a.PayById == 1).Sum(a => a.Quantity);

		[ProtoIgnore]
		public decimal InnerCount => Quantities.Where(a => a.PayById == 2).Sum(a => a.Quantity);

		/// <summary>
		/// An event that neither opens nor closes a session counts as an issue.
		/// </summary>
		[ProtoIgnore]
		public bool IsIssue => !IsOpen && !IsClose;

		/// <summary>
		/// StationName, IsOpen and IsClose are not carried into the perf event.
		/// </summary>
		public PerfEventRecord ToPerfEvent()
		{
			return new PerfEventRecord(RecordId, RecordedAt, UnitId, UnitName, Quantities, Table);
		}
	}
}
