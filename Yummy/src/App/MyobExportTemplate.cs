using ProtoBuf;

namespace Yummy.App;

/// <summary>
/// How payroll lines are described in a MYOB export: description templates per kind of work and
/// the serialised location, division, activity and job mappings. Stored as a protobuf setting.
/// </summary>
[ProtoContract(SkipConstructor = true)]
public record MyobExportTemplate(
    [property: ProtoMember(1)] string PickingDescriptionTemplate,
    [property: ProtoMember(2)] string PackingDescriptionTemplate,
    [property: ProtoMember(3)] string PieceworkDescriptionTemplate,
    [property: ProtoMember(4)] string HourlyDescriptionTemplate,
    [property: ProtoMember(5)] string EmployeeDetailsTemplate,
    [property: ProtoMember(6)] string LocationMappingString,
    [property: ProtoMember(7)] string DivisionMappingString,
    [property: ProtoMember(8)] string ActivityMappingString,
    [property: ProtoMember(9)] string JobMappingString);
