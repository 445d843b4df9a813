using ProtoBuf;

namespace Yummy.App;

/// <summary>
/// A choice of divisions and locations (empty means all). Stored as a protobuf setting.
/// </summary>
[ProtoContract]
public class DivLocFilter
{
    [ProtoMember(1)] public string[] DivisionCodes { get; set; } = Array.Empty<string>();
    [ProtoMember(2)] public int[] LocationIds { get; set; } = Array.Empty<int>();
}
