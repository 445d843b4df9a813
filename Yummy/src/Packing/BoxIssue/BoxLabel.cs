/*
 * Describes a box of punnets by punnet type, quantity and an optional sequence number, and turns
 * that into either a display record or a PunnetBox scancode. GetInfo looks up the punnet name in a
 * supplied list. MakeABoxLabel range-checks each value, encodes it in base 34 and joins the parts
 * into one barcode string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Hardware;
using Yummy.List;

namespace Yummy.Packing.BoxIssue
{
    public class BoxLabel
    {
        public BoxLabel(int punnetTypeId, int qty, int? sequence)
        {
            PunnetTypeId = punnetTypeId;
            Qty = qty;
            Sequence = sequence;
        }

        public int PunnetTypeId { get; private set; }

        public int Qty { get; private set; }

        public int? Sequence { get; private set; }

        /// <summary>
        /// The name comes from the first punnet type with a matching id. If none matches,
        /// PunnetName is null.
        /// </summary>
        public BoxLabelInfo GetInfo(IEnumerable<PunnetType> punnets)
        {
            var punnetName = punnets.Where(p => p.PunnetTypeId == PunnetTypeId).Select(p => p.Description).FirstOrDefault();
            return new BoxLabelInfo(PunnetTypeId, punnetName, Qty, Sequence);
        }

        /// <summary>
        /// Each field becomes a base-34 string of fixed width. Two digits hold at most 34*34-1 =
        /// 1155 and three digits at most 34*34*34-1 = 39303, so 1156 and 39304 are the first
        /// rejected values. The parts are joined without separators, so padding each one to its
        /// fixed width is what lets the fields be told apart.
        /// </summary>
        public Scancode MakeABoxLabel()
        {
            if (PunnetTypeId>=1156)
                throw new OverflowException($"MakeABoxLabel: PunnetTypeId ({PunnetTypeId}) too large to fit into barcode format!");
            if (Qty>=1156)
                throw new OverflowException($"MakeABoxLabel: EmployeeId ({Qty}) too large to fit into barcode format!");
            if (Sequence != null && Sequence.Value>=39304)
                throw new OverflowException($"MakeABoxLabel: SequenceNo ({Sequence}) too large to fit into barcode format!");
            var punnetPart = Base36.ToStringWithBase(PunnetTypeId, 34, 1).Replace('O', 'Z');
            punnetPart = punnetPart.PadLeft(2, '1');
            var qtyPart = Base36.ToStringWithBase(Qty, 34, 1).Replace('O', 'Z');
            qtyPart = qtyPart.PadLeft(2, '1');
            // A null sequence adds nothing, so the payload is only the punnet part followed by the
            // quantity part.
            var seqPart = Sequence == null ? string.Empty
                : Base36.ToStringWithBase(Sequence.Value, 34, 1).Replace('O', 'Z').PadLeft(3, '1');
            return new Scancode(BarcodeType.PunnetBox, punnetPart + qtyPart + seqPart);
        }
    }

    /// <summary>
    /// Read-only view of a box label with the resolved punnet name, built by BoxLabel.GetInfo.
    /// </summary>
    public class BoxLabelInfo
    {
        public BoxLabelInfo(int punnetTypeId, string punnetName, int qty, int? sequence)
        {
            PunnetTypeId = punnetTypeId;
            PunnetName = punnetName;
            Qty = qty;
            Sequence = sequence;
        }

        public int PunnetTypeId { get; private set; }

        public string PunnetName { get; private set; }

        public int Qty { get; private set; }

        public int? Sequence { get; private set; }
    }
}
