/*
 * Records a single pick as a protobuf-serializable record: when and where it was made, for which
 * unit, and the quantities picked, each tagged with a pay type. The kgs, outer and inner counts
 * are not stored. Each is read back by adding up the quantities whose PayById matches that type,
 * so a record holding several entries of one type reports their total.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Yummy.Performance;


namespace Yummy.Picking
{
    [ProtoBuf.ProtoContract()]
    public class PickEventRecord : IPerfEvent, IPieceOfWork
    {


        /// <summary>
        /// Used by protobuf deserialization; starting Quantities empty lets the count properties
        /// return 0 when no quantities were serialized.
        /// </summary>
        private PickEventRecord(){
            this.Quantities = new List<QuantityVariant>();

        }

        public PickEventRecord(
            int recordId,
            DateTime recordedAt,
            int unitId,
            string unitName,
            string unitDetail,
            IEnumerable<QuantityVariant> quantities,
            string stationName,
            int blockId,
            int? cage,
            bool isRubbish,
            WorkSourceTable table)
        {
            this.RecordId = recordId;
            this.RecordedAt = recordedAt;
            this.UnitId = unitId;
            this.UnitName = unitName;
            this.UnitDetail = unitDetail;
            this.Quantities = quantities;
            this.StationName = stationName;
            this.BlockId = blockId;
            this.Cage = cage;
            this.IsRubbish = isRubbish;
            this.Table = table;
        }

        [ProtoBuf.ProtoMember(1)]
        public int RecordId { get; private set; }
        [ProtoBuf.ProtoMember(2)]
        public DateTime RecordedAt { get; private set; }
        [ProtoBuf.ProtoMember(3)]
        public int UnitId { get; private set; }
        [ProtoBuf.ProtoMember(4)]
        public string UnitName { get; private set; }
        [ProtoBuf.ProtoMember(5)]
        public string UnitDetail { get; private set; }

        [ProtoBuf.ProtoMember(6)]
        public IEnumerable<QuantityVariant> Quantities { get; private set; }

        [ProtoBuf.ProtoMember(7)]
        public string StationName { get; private set; }
        [ProtoBuf.ProtoMember(8)]
        public int BlockId { get; private set; }
        [ProtoBuf.ProtoMember(9)]
        public int? Cage { get; private set; }
        [ProtoBuf.ProtoMember(10)]
        public bool IsRubbish { get; private set; }
        /// <summary>
        /// Wire tag 20 instead of 11; these numbers must stay fixed for stored data to read back
        /// into the same properties.
        /// </summary>
        [ProtoBuf.ProtoMember(20)]
        public WorkSourceTable Table { get; private set; }

        /// <summary>
        /// These three sums run on each read, and a pay type with no matching quantity gives 0.
        /// </summary>
        [ProtoBuf.ProtoIgnore]
        public decimal KgsPicked{ get{ return Quantities.Where(a=> a.PayById == PayBy.KgsPicked ).Sum(a=>a.Quantity); } }
        [ProtoBuf.ProtoIgnore]
        public decimal OuterCount{ get{ return Quantities.Where(a=>a.PayById == PayBy.OuterContainers ).Sum(a=>a.Quantity ); } }
        [ProtoBuf.ProtoIgnore]
        public decimal InnerCount{ get{ return Quantities.Where(a=>a.PayById == PayBy.InnerContainers ).Sum(a=>a.Quantity ); } }
    }
}
