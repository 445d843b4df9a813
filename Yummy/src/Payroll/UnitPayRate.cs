namespace Yummy.Payroll;

/// <summary>
/// Represents the payment rate configuration for a specific unit and unit type
/// </summary>
/// <param name="UnitName"> Name of the unit to configure the payrate for  </param>
/// <param name="Rate"> How much in dollars per {PayBy} units n amount of hours</param>
/// <param name="PayBy"> What quanity of units should the person be paid for 1 hour of work</param>
public record UnitPayRate(string UnitName, decimal Rate, int PayBy);
