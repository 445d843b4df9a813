/*
 * Represents warnings issued to workers at stations and rolls them up per employee. Warning is the
 * serialized record. WarnedEmployee.FromWarnings groups warnings by the employee they were issued
 * for and looks up each employee's name, employer and active flag from employee summaries. The
 * resulting objects then give type counts (computed once and cached), accepted counts and
 * WarningSummary rows split by packing or picking category. Their active flag follows employee
 * activation and deactivation events passed to Apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace Yummy.Performance;

/// <summary>
/// With ImplicitFields.AllPublic, protobuf-net numbers the public members implicitly. The private
/// parameterless constructor gives it a way to create instances when reading.
/// </summary>
[ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
public class Warning
{
    /// <summary>
    /// Summarise picks one of these two labels from IsPackerWarning: Packing when true, Picking
    /// when false.
    /// </summary>
    public const string WarnCategoryPicking = "Picking";
    public const string WarnCategoryPacking = "Packing";

    private Warning() { }
    
    /// <summary>
    /// A null acceptedAt marks the warning as not yet accepted, which is what AcceptedCount tests.
    /// A null issuedFor is grouped under employee id -1 by WarnedEmployee.FromWarnings.
    /// </summary>
    public Warning(Guid warningId, string stationName, DateTime issuedAt, int? issuedBy, int? issuedFor,  int? tray, string warningType, bool isPackerWarning, DateTime? acceptedAt, string? systemCode = null)
    {
        WarningId = warningId;
        StationName = stationName;
        IssuedAt = issuedAt;
        IssuedBy = issuedBy;
        IssuedFor = issuedFor;
        Tray = tray;
        WarningType = warningType;
        IsPackerWarning = isPackerWarning;
        AcceptedAt = acceptedAt;
        SystemCode = systemCode;
    }
    
    public Guid WarningId { get; private set; }
    public string StationName { get; private set; }
    public DateTime IssuedAt { get; private set; }
    public int? IssuedBy { get; private set; }
    public int? IssuedFor { get; private set; }
    public int? Tray { get; private set; }
    public string WarningType { get; private set; }
    public bool IsPackerWarning { get; private set; }
    public DateTime? AcceptedAt { get; private set; }
    public string? SystemCode { get; private set; }    
}

/// <summary>
/// One row per employee and (warning type, category) pair. WarningCount counts that pair only,
/// while TotalWarnings repeats the employee's count across all types.
/// </summary>
public class WarningSummary
{
    public WarningSummary(DateTime date, int employeeId, string employeeName, string employerName, string category,
        string warningType, int warningCount, int totalWarnings)
    {
        Date = date;
        EmployeeId = employeeId;
        EmployeeName = employeeName;
        EmployerName = employerName;
        Category = category;
        WarningType = warningType;
        WarningCount = warningCount;
        TotalWarnings = totalWarnings;
    }

    public DateTime Date { get; private set; }
    public int EmployeeId { get; private set; }
    public string EmployeeName { get; private set; }
    public string EmployerName { get; private set; }
    public string Category { get; private set; }
    public string WarningType { get; private set; }
    public int WarningCount { get; private set; }
    public int TotalWarnings { get; private set; }
}

public struct WarningTypeCount
{
    public WarningTypeCount(string warningType, int warningCount)
    {
        WarningType = warningType;
        WarningCount = warningCount;
    }

    public string WarningType { get; private set; }
    public int WarningCount { get; private set; }
    
    /// <summary>
    /// Counts warnings per type, largest first. For types A, B, A the result is [(A,2),(B,1)]. The
    /// sort is stable, so tied types keep the order in which each type first appears.
    /// </summary>
    public static WarningTypeCount[] FromWarnings(IEnumerable<Warning> warnings) =>
        warnings.GroupBy(w => w.WarningType)
            .Select(g => new WarningTypeCount(g.Key, g.Count()))
            .OrderByDescending(a => a.WarningCount)
            .ToArray();
}

public class WarnedEmployee
{
    /// <summary>
    /// Enumerated again by AcceptedCount, WarningTypes and Summarise, so it should be a
    /// materialized collection; FromWarnings passes arrays.
    /// </summary>
    private readonly IEnumerable<Warning> warnings;
    /// <summary>
    /// Stays null until the first read of WarningTypes fills it.
    /// </summary>
    private WarningTypeCount[] warningTypes;
    readonly int warningCount;

    public WarnedEmployee(int employeeId, string employeeName, string employerName, bool isActive, IEnumerable<Warning> warnings)
    {
        EmployeeId = employeeId;
        EmployeeName = employeeName;
        EmployerName = employerName;
        IsActive = isActive;
        this.warnings = warnings;
        // The total is captured once here, while AcceptedCount re-filters the sequence on every
        // read.
        warningCount = warnings.Count();
    }

    public int EmployeeId { get; private set; }
    public string EmployeeName { get; private set; }
    public string EmployerName { get; private set; }
    public bool IsActive { get; private set; }
    public int WarningCount => warningCount;
    public int AcceptedCount => warnings.Where(a => a.AcceptedAt.HasValue).Count();
    public IEnumerable<Warning> Warnings => warnings;

    /// <summary>
    /// Events for other employees are ignored, so one event can be applied to every WarnedEmployee.
    /// </summary>
    public void Apply(Yummy.Employees.EmployeeDeactivatedEvent msg)
    {
        if (msg.EmployeeId == EmployeeId)
        {
            IsActive = false;
        }
    }

    public void Apply(Yummy.Employees.EmployeeActivatedEvent msg)
    {
        if (msg.EmployeeId == EmployeeId)
        {
            IsActive = true;
        }
    }

    /// <summary>
    /// Computed on the first read and then reused. Because the grouping is the same as
    /// WarningTypeCount.FromWarnings, both give equal results.
    /// </summary>
    public WarningTypeCount[] WarningTypes
    {
        get
        {
            if (warningTypes == null)
            {
                warningTypes = groupByType(warnings);
            }
            return warningTypes;
        }
    }

    /// <summary>
    /// Every row takes the earliest IssuedAt calendar day across all of this employee's warnings.
    /// Min throws on an empty sequence, which FromWarnings never produces. For example, two packer
    /// "Late" warnings and one picker "Late" warning give the rows (Packing, Late, 2, 3) and
    /// (Picking, Late, 1, 3).
    /// </summary>
    public WarningSummary[] Summarise()
    {
        var date = warnings.Min(a => a.IssuedAt.Date);
        return warnings
            .GroupBy(w => (w.WarningType, w.IsPackerWarning))
            .Select(g => new WarningSummary(date, 
                EmployeeId, 
                EmployeeName, 
                EmployerName, 
                g.Key.IsPackerWarning ? Warning.WarnCategoryPacking : Warning.WarnCategoryPicking,  
                g.Key.WarningType,
                g.Count(),
                WarningCount))
            .OrderByDescending(a => a.WarningCount)
            .ToArray();
    }

    static WarningTypeCount[] groupByType(IEnumerable<Warning> ws) => 
        ws.GroupBy(w => w.WarningType)
            .Select(g => new WarningTypeCount(g.Key, g.Count()))
            .OrderByDescending(a => a.WarningCount)
            .ToArray();

    /// <summary>
    /// Each lookup appends a sentinel summary with id -1 named "UNMATCHED", so warnings with no
    /// IssuedFor resolve to that name. An id found neither in employees nor as -1 gets a null name,
    /// a null employer and false for active. If an id appears more than once, the first match wins.
    /// Each lookup is a linear scan, run once per employee group.
    /// </summary>
    public static WarnedEmployee[] FromWarnings(IEnumerable<Warning> warnings, IEnumerable<Yummy.Employees.EmployeeSummary> employees, IEnumerable<Yummy.Contractors.Contractor> contractors)
    {
        Func <int, IEnumerable<Yummy.Employees.EmployeeSummary>, string> getName = (id, emps) => emps    
                    .Concat([new Yummy.Employees.EmployeeSummary(-1, "UNMATCHED", "","", true, -1, null, null)])
                    .Where(a => a.EmployeeId == id)
                    .Select(a => a.DisplayName)
                    .FirstOrDefault();
        
        // Unlike the two lookups beside it, this one reads employees from the enclosing scope and
        // resolves the employer through the contractors list.
        Func <int, string> getEmployerName = id => employees    
            .Concat([new Yummy.Employees.EmployeeSummary(-1, "UNMATCHED", "","", true, -1, null, null)])
            .Where(a => a.EmployeeId == id)
            .Select(a => a.GetEmployerName(contractors))
            .FirstOrDefault();

        Func<int, IEnumerable<Yummy.Employees.EmployeeSummary>, bool> getActive = (id, emps) => emps
            .Concat([new Yummy.Employees.EmployeeSummary(-1, "UNMATCHED", "", "", true, -1, null, null)])
            .Where(a => a.EmployeeId == id)
            .Select(a => a.IsActive)
            .FirstOrDefault();
        
        // Groups are never empty, so every employee's Summarise has a minimum date. Employees with
        // the most warnings come first.
        return warnings.GroupBy(w => w.IssuedFor.GetValueOrDefault(-1))
            .Select(g => new WarnedEmployee(g.Key, getName(g.Key, employees), getEmployerName(g.Key), getActive(g.Key, employees), g.ToArray()))
            .OrderByDescending(a => a.WarningCount)
            .ToArray();
    }
}
