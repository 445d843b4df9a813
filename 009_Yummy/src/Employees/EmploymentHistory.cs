using ProtoBuf;

namespace Yummy.Employees;

/// <summary>
/// An employee's periods of employment (start, end if terminated, contractor), as the server
/// sends them (protobuf).
/// </summary>
[ProtoContract]
public class EmploymentHistory
{
    [ProtoMember(1)] public int EmployeeId { get; set; }
    [ProtoMember(2)] public List<EmploymentPeriod> Periods { get; set; } = new();
}

[ProtoContract]
public class EmploymentPeriod
{
    [ProtoMember(1)] public DateTime StartDate { get; set; }
    [ProtoMember(2)] public DateTime? EndDate { get; set; }
    [ProtoMember(3)] public int ContractorId { get; set; }
}
