using ProtoBuf;

namespace Yummy.Employees;

/// <summary>
/// An employee's employment history as the server sends it (protobuf). No caller reads its fields.
/// </summary>
[ProtoContract]
public class EmploymentHistory
{
}
