/*
 * Defines how a pack quantity is measured: Kg is 0, Outer is 1 and Inner is 2.
 */
using Yummy.Types;

namespace Yummy.Packing;

public enum PackQtyVariants
{
    Kg = 0,
    Outer = 1,
    Inner = 2
}
