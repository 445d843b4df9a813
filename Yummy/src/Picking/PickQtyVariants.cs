/*
 * Units a pick quantity can be given in. Each EnumMember value equals its member name, so renaming
 * a member changes its serialized text.
 */
using System;
using System.Runtime.Serialization;

namespace Yummy.Picking
{
    [Serializable, DataContract(Namespace = nameof(Yummy))]
    public enum PickQtyVariants
    {
        [EnumMember(Value = nameof(Kg))]
        Kg = 0,

        [EnumMember(Value = nameof(Outer))]
        Outer = 1,

        [EnumMember(Value = nameof(Inner))]
        Inner = 2,
    }
}
