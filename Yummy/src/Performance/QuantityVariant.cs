/*
 * Pairs a pay-by variant id with a quantity, which is passed through Normalize before it is
 * stored.
 */
using System;
using Yummy.Types;

namespace Yummy.Performance
{
    public class QuantityVariant
    {
        public QuantityVariant(int payById, decimal quantity)
        {
            PayById = payById;
            Quantity = quantity.Normalize();
        }
        public int PayById { get; private set; }
        public decimal Quantity { get; private set; }
    }
}
