using ProtoBuf;

namespace Yummy.Employees;

/// <summary>
/// Employee hourly pay rate
/// </summary>
[ProtoContract]
public record EmployeeHourlyPayRate
{
    /// <summary>
    /// Employee hourly pay rate
    /// </summary>
    /// <param name="employeeId">Employee identifier</param>
    /// <param name="payRateHourly">Employee pay rate per hour</param>
    public EmployeeHourlyPayRate(int employeeId, double payRateHourly)
    {
        EmployeeId = employeeId;
        PayRateHourly = payRateHourly;
    }

    /// <summary>
    /// Employee identifier
    /// </summary>
    [ProtoMember(1)]
    public int EmployeeId { get; init; }

    /// <summary>
    /// Employee pay rate per hour
    /// </summary>
    [ProtoMember(2)]
    public double PayRateHourly { get; init; }

    /// <summary>
    /// Lets protobuf-net create an empty instance and then fill members 1 and 2 when deserializing;
    /// it is private so callers must supply both values.
    /// </summary>
    private EmployeeHourlyPayRate()
    {
    }
}
