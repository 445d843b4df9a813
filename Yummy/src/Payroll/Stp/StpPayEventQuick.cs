/*
 * Groups an organisation name, run timestamp and version string as one value compared field by
 * field.
 */
namespace Yummy.Payroll.Stp;

public record StpPayEventQuick(string OrgName, System.DateTime RunDateTimeStamp, string StpVersion);
