/*
 * Source tables for pick records. Each member has a literal EnumMember string, so a member can be
 * renamed in code without changing its serialized value.
 */
using System;
using System.Runtime.Serialization;

namespace Yummy.Picking
{
    [Serializable, DataContract(Namespace = nameof(Yummy))]
    public enum PickTable
    {
        [EnumMember(Value = "WeighIn")]
        WeighIn = 1,

        [EnumMember(Value = "PickBox")]
        PickBox = 2,

        [EnumMember(Value = "Teams")]
        Teams = 3,

        [EnumMember(Value = "PickRecord")]
        PickRecord = 4,
    }
}
