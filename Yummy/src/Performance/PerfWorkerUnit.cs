/*
 * Holds one output unit's quantities per pay variant, a rate and a chosen pay-by id. The payable
 * quantity, its variant name and the pay are all worked out on read from the first variant whose
 * PayById equals PayBy. Calling SetRate with a pay-by id therefore changes PayableQty and Pay
 * together.
 */
using ProtoBuf;
using System.Linq;

namespace Yummy.Performance
{
    /// <summary>
    /// One unit of output for a worker, with quantities per pay variant; protobuf member numbers
    /// must stay stable.
    /// </summary>
    [ProtoContract]
    public class PerfWorkerUnit
    {
        /// <summary>
        /// PayVariants stays null here, which the derived properties allow for through their
        /// null-conditional reads.
        /// </summary>
        private PerfWorkerUnit()
        {
        }

        public PerfWorkerUnit(int unitId, string unitName, PayVariantQuantity[] payVariants, decimal? rate, int? payBy)
        {
            UnitId = unitId;
            UnitName = unitName;
            PayVariants = payVariants;
            Rate = rate;
            PayBy = payBy;
        }

        [ProtoMember(1)]
        public int UnitId { get; private set; }
        [ProtoMember(2)]
        public string UnitName { get; private set; }
        [ProtoMember(3)]
        public PayVariantQuantity[] PayVariants { get; private set; }
        [ProtoMember(4)]
        public decimal? Rate { get; private set; }
        [ProtoMember(5)]
        public int? PayBy { get; private set; }


        /// <summary>
        /// Only the first matching variant counts; a missing variant array or no match gives 0.
        /// </summary>
        [ProtoIgnore]
        public decimal PayableQty => this.PayVariants?.FirstOrDefault(a => a.PayById == this.PayBy)?.Quantity ?? 0;
        [ProtoIgnore]
        public string PayableVariantName => this.PayVariants?.FirstOrDefault(a => a.PayById == this.PayBy)?.Name;

        /// <summary>
        /// A null Rate makes the product null, so pay falls back to 0. For example, 40 units at
        /// 0.650 gives 26.000.
        /// </summary>
        [ProtoIgnore]
        public decimal Pay => (this.PayableQty * this.Rate) ?? 0;

        /// <summary>
        /// Leaves PayBy unchanged, so the payable variant stays the same.
        /// </summary>
        public void SetRate(decimal? rate)
        {
            this.Rate = rate;
        }

        public void SetRate(decimal? rate, int payBy)
        {
            this.Rate = rate;
            this.PayBy = payBy;
        }

        public string GetUnitNameVariantString()
        {
            var variantName = this.PayableVariantName;
            // Variant is shown only when it adds something beyond the unit name.
            if (variantName != null && variantName.Length > 0 && variantName != this.UnitName)
            {
                return this.UnitName + " (" + variantName + ")";
            }
            return this.UnitName;
        }
    }
}
