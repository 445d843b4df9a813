/*
 * Packs a container type id, a pay-by type (1 or 2) and a quantity into a short base-62 barcode
 * label, and reads such labels back. MakeContainerQuantityLabel picks a 3-, 4- or 5-character
 * layout from the sizes of the values, zero-pads each field to its width and joins them.
 * ParseLabel infers the same layout from the trimmed label length and splits by position.
 * FromLabel runs ParseLabel and then the constructor, so the pay-by check is applied to parsed
 * labels too.
 */
using System;
using Yummy.Hardware;

namespace Yummy.Picking
{
    public class ContainerQuantity
    {
        /// <summary>
        /// One base-62 digit holds 0 to 61 and two digits hold 0 to 3843; these are the limits
        /// behind every field width.
        /// </summary>
        private const int Base = 62;
        public ContainerQuantity(int containerTypeId, int payBy, int quantity)
        {
            ContainerTypeId = containerTypeId;
            // Only 1 and 2 are accepted, so any pay-by value fits in one base-62 digit.
            if (payBy != 1 && payBy != 2)
                throw new ArgumentOutOfRangeException($"ContainerQuantity: PayByType ({payBy}) is outside the list of allowed values!");
            PayByType = payBy;
            Quantity = quantity;
        }
        public int ContainerTypeId { get; private set; }
        public int PayByType { get; private set; }
        public int Quantity { get; private set; }

        public Scancode GetBarcode()
        {
            return MakeContainerQuantityLabel(ContainerTypeId, PayByType, Quantity);
        }

        /// <summary>
        /// Joins plain decimal values with no separators, so it differs from the barcode label; for
        /// example (12, 1, 5) gives "1215".
        /// </summary>
        public override string ToString()
        {
            return $"{ContainerTypeId}{PayByType}{Quantity}";
        }

        public static Scancode MakeContainerQuantityLabel(int containerTypeId, int payByType, int quantity)
        {
            if (payByType != 2 && payByType != 1)
                throw new ArgumentOutOfRangeException($"MakeContainerQuantityLabel: PayByType ({payByType}) is outside the list of allowed values!");

            // The layout is chosen first, and the checks below then throw when even the chosen
            // widths cannot hold a value.
            var lengths = getCodeLengths(containerTypeId, quantity);

            if (!validateLength(containerTypeId, lengths.CodeLength))
                throw new OverflowException($"MakeContainerQuantityLabel: ContainerTypeId ({containerTypeId}) too large to fit into barcode format!");
            if (!validateLength(payByType, lengths.PayByLength))
                throw new OverflowException($"MakeContainerQuantityLabel: PayByType ({payByType}) too large to fit into barcode format!");
            if (!validateLength(quantity, lengths.QuantityLength))
                throw new OverflowException($"MakeContainerQuantityLabel: Quantity ({quantity}) too large to fit into barcode format!");

            // Fixed-width padding is what lets ParseLabel split the label by position alone.
            var paddedContainer = Base62.ToString62(containerTypeId).PadLeft(lengths.CodeLength, '0');

            var paddedPayBy = Base62.ToString62(payByType);
            paddedPayBy = paddedPayBy.PadLeft(lengths.PayByLength, '0');

            var paddedQuantity = Base62.ToString62(quantity);
            paddedQuantity = paddedQuantity.PadLeft(lengths.QuantityLength, '0');

            var label = $"{paddedContainer}{paddedPayBy}{paddedQuantity}";

            return new Scancode(BarcodeType.ContainerQuantity, label);
        }

        /// <summary>
        /// True only when 0 &lt;= value &lt; 62^maxlength, so negative values always fail.
        /// </summary>
        private static bool validateLength(int testValue, int maxlength)
        {
            return testValue < Math.Pow(Base, maxlength) && testValue >= 0;
        }

        /// <summary>
        /// Example: container 5 and quantity 70 fail the one-digit test (70 &gt;= 62) but pass the
        /// second, giving widths 1,1,2 and a 4-character label. Any other case, including container
        /// &gt;= 62 or a negative value, falls to 2,1,2.
        /// </summary>
        private static (int CodeLength, int PayByLength, int QuantityLength) getCodeLengths(int containerType, int quantity)
        {
            int containerTypeLen;
            int payByLen;
            int quantityLen;

            if (validateLength(containerType, 1) && validateLength(quantity, 1))
            {
                containerTypeLen = 1;
                payByLen = 1;
                quantityLen = 1;
            }
            else if (validateLength(containerType, 1) && validateLength(quantity, 2))
            {
                containerTypeLen = 1;
                payByLen = 1;
                quantityLen = 2;
            }
            else
            {
                containerTypeLen = 2;
                payByLen = 1;
                quantityLen = 2;
            }

            return (containerTypeLen, payByLen, quantityLen);
        }

        //Code|PayByType|Qty

        //parses a barcode value for container barcode and returns the container type, pay type and quantity
        public static (int ContainerType, int PayType, int Quantity) ParseLabel(string labelValue)
        {
            var testValue = labelValue.Trim();
            int contVal, payVal, qtyVal;
            bool contSuccess, paySuccess, qtySuccess;
            // The three lengths match the three layouts from getCodeLengths. A 5-character label
            // is split as 2,1,2 even if the container part has a leading padding digit.
            if (testValue.Length == 3)
            {
                contSuccess = Base62.Int32TryParseBase62(testValue.Substring(0, 1), out contVal);
                paySuccess = Base62.Int32TryParseBase62(testValue.Substring(1, 1), out payVal);
                qtySuccess = Base62.Int32TryParseBase62(testValue.Substring(2, 1), out qtyVal);
            }
            else if (testValue.Length == 4)
            {

                contSuccess = Base62.Int32TryParseBase62(testValue.Substring(0, 1), out contVal);
                paySuccess = Base62.Int32TryParseBase62(testValue.Substring(1, 1), out payVal);
                qtySuccess = Base62.Int32TryParseBase62(testValue.Substring(2, 2), out qtyVal);
            }
            else if (testValue.Length == 5)
            {
                contSuccess = Base62.Int32TryParseBase62(testValue.Substring(0, 2), out contVal);
                paySuccess = Base62.Int32TryParseBase62(testValue.Substring(2, 1), out payVal);
                qtySuccess = Base62.Int32TryParseBase62(testValue.Substring(3, 2), out qtyVal);
            }
            else
            {
                // Forcing every flag to false makes any other length throw the "containerType"
                // exception first.
                contSuccess = false;
                paySuccess = false;
                qtySuccess = false;
                contVal = 0;
                payVal = 0;
                qtyVal = 0;
            }

            // The checks run in field order, so only the first failing field is reported.
            if (!contSuccess) throw new ArgumentOutOfRangeException("containerType");
            if (!paySuccess) throw new ArgumentOutOfRangeException("payType");
            if (!qtySuccess) throw new ArgumentOutOfRangeException("quantity");

            return (contVal, payVal, qtyVal);
        }

        public static ContainerQuantity FromLabel(string label)
        {
            var parts = ParseLabel(label);
            return new ContainerQuantity(parts.ContainerType, parts.PayType, parts.Quantity);
        }
    }
}
