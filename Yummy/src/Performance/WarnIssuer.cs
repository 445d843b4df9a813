/*
 * Ranks the employees who issued warnings by how many each issued, and looks up each issuer's
 * display name in the employee summaries. Each WarnIssuer holds its own warnings and counts them
 * once when it is built. It groups them by warning type only the first time WarningTypes is read,
 * then returns that cached result.
 */
namespace Yummy.Performance;

using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Employees;

public class WarnIssuer
{
    private readonly IEnumerable<Warning> warnings;
    private WarningTypeCount[] warningTypes;
    private readonly int warningCount;

    public WarnIssuer(int employeeId, string employeeName, IEnumerable<Warning> warnings)
    {
        this.EmployeeId = employeeId;
        this.EmployeeName = employeeName;
        this.warnings = warnings;
        // Count() walks the sequence here, in the constructor. FromWarnings passes an array, so
        // this count and the later type grouping see the same items.
        this.warningCount = warnings.Count();
    }

    public int EmployeeId { get; private set; }
    public string EmployeeName { get; private set; }

    public int WarningCount => this.warningCount;

    public WarningTypeCount[] WarningTypes
    {
        get
        {
            if (this.warningTypes == null)
            {
                this.warningTypes = groupByType(this.warnings);
            }
            return this.warningTypes;
        }
    }

    private static WarningTypeCount[] groupByType(IEnumerable<Warning> ws) =>
        ws.GroupBy(w => w.WarningType)
           .OrderByDescending(g => g.Count())
           .Select(g => new { WarningType = g.Key, WarningCount = g.Count() })
           .Select(a => new WarningTypeCount(a.WarningType, a.WarningCount)).ToArray();

    public static WarnIssuer[] FromWarnings(IEnumerable<Warning> warnings, IEnumerable<EmployeeSummary> employees)
    {
        // Gives a null name when no employee summary has the id.
        Func<int, IEnumerable<EmployeeSummary>, string> getName = (id, emps) => emps.Where(a => a.EmployeeId == id).Select(a => a.DisplayName).FirstOrDefault();
        var issuers = warnings
            .Where(w => w.IssuedBy != null)
            .GroupBy(w => w.IssuedBy)
            .Select(g => new WarnIssuer(g.Key.Value, getName(g.Key.Value, employees), g.ToArray()))
            .OrderByDescending(a => a.WarningCount)
            .ToArray();
        return issuers;
    }
}
