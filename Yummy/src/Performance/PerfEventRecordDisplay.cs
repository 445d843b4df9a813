/*
 * Pairs a performance event with its unit's stats so a view can read flat, ready-made columns. The
 * constructor rejects a pair whose unit names differ in more than letter case, and every getter
 * then reads live from both objects. The payable measure is the quantity whose PayById equals the
 * unit's PayBy. The other quantities fill three numbered slots by position, and each slot's name
 * comes from matching its PayById in the unit's PayVariants.
 */
using System;
using System.Linq;
using Yummy.Picking;

namespace Yummy.Performance
{
    public class PerfEventRecordDisplay
    {
        public PerfEventRecordDisplay(IPerfEvent record, ISessionStatsUnit unit)
        {
            // Both names are lowered before comparing, so "Bins" and "bins" pass while "Bin" and
            // "Bins" throw.
            if(record.UnitName.ToLower() != unit.UnitName.ToLower())
            {
                throw new ArgumentOutOfRangeException("UnitName");
            }

            Record = record;
            Unit = unit;
        }

        public IPerfEvent Record { get; private set; }
        public ISessionStatsUnit Unit { get; private set; }

        public string UnitName 
        {
            get
            {
                // A pick event shows its UnitDetail instead of the shared unit name.
                if(Record is PickEventRecord p)
                {
                    return p.UnitDetail;
                }
                return Record.UnitName;
            }
        }
        public DateTime RecordedAt { get { return Record.RecordedAt; } }
        public string PayableMeasureName { get { return Unit.PayableVariantName; } }
        public decimal? PayableMeasureQuantity
        {
            get
            {
                // This yields null when no quantity carries the unit's PayBy id. For example,
                // PayBy 4 with quantities for ids 1 and 2 gives null.
                return Record.Quantities.FirstOrDefault(a => a.PayById == Unit.PayBy)?.Quantity;
            }
        }

        public string Thing1Name
        {
            get
            {
                // Slot 1 reads position 0 of Quantities, slot 2 position 1 and slot 3 position 2.
                // With two entries, slot 3 gives "" for its name and null for its quantity.
                if (Record.Quantities.Any() == false)
                    return "";
                return Unit.PayVariants.FirstOrDefault(v => v.PayById == Record.Quantities.First().PayById).Name;
            }
        }
        public decimal? Thing1Quantity
        {
            get
            {
                if (Record.Quantities.Any() == false)
                    return null;
                return Record.Quantities.First().Quantity;
            }
        }
        public string Thing2Name
        {
            get
            {
                // Count() walks the whole sequence on each read, and so does the Skip in the line
                // after it.
                if (Record.Quantities.Count() < 2)
                    return "";
                return Unit.PayVariants.FirstOrDefault(v => v.PayById == Record.Quantities.Skip(1).First().PayById).Name;
            }
        }
        public decimal? Thing2Quantity
        {
            get
            {
                if (Record.Quantities.Count() < 2)
                    return null;
                return Record.Quantities.Skip(1).First().Quantity;
            }
        }
        public string Thing3Name
        {
            get
            {
                if (Record.Quantities.Count() < 3)
                    return "";
                return Unit.PayVariants.FirstOrDefault(v => v.PayById == Record.Quantities.Skip(2).First().PayById).Name;
            }
        }
        public decimal? Thing3Quantity
        {
            get
            {
                if (Record.Quantities.Count() < 3)
                    return null;
                return Record.Quantities.Skip(2).First().Quantity;
            }
        }
    }
}
