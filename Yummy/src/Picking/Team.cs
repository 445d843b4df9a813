using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace Yummy.Picking;

/// <summary>
/// A picking team: the employees picking together under one team id at a location on a day.
/// </summary>
[ProtoContract]
public class Team
{
    private Team() { }

    public Team(int teamId, DateTime date, int locationId, int[] employees)
    {
        TeamId = teamId;
        Date = date;
        LocationId = locationId;
        Employees = employees ?? Array.Empty<int>();
    }

    [ProtoMember(1)] public int TeamId { get; private set; }
    [ProtoMember(2)] public DateTime Date { get; private set; }
    [ProtoMember(3)] public int LocationId { get; private set; }
    [ProtoMember(4)] public int[] Employees { get; private set; } = Array.Empty<int>();

    public void AddEmployee(int employeeId)
    {
        if (!Employees.Contains(employeeId))
            Employees = Employees.Append(employeeId).ToArray();
    }

    public void RemoveEmployee(int employeeId)
    {
        Employees = Employees.Where(a => a != employeeId).ToArray();
    }
}

/// <summary>
/// One employee's membership of a team: a row of the client table TeamMember.
/// </summary>
[ProtoContract]
public class TeamMember
{
    private TeamMember() { }

    public TeamMember(int teamId, DateTime date, int locationId, int employeeId)
    {
        TeamId = teamId;
        Date = date;
        LocationId = locationId;
        EmployeeId = employeeId;
    }

    [ProtoMember(1)] public int TeamId { get; set; }
    [ProtoMember(2)] public DateTime Date { get; set; }
    [ProtoMember(3)] public int LocationId { get; set; }
    [ProtoMember(4)] public int EmployeeId { get; set; }

    /// <summary>
    /// Groups member rows by team id, date and location into teams.
    /// </summary>
    public static IEnumerable<Team> AssembleTeams(IEnumerable<TeamMember> members)
        => members.GroupBy(a => (a.TeamId, a.Date, a.LocationId))
            .Select(g => new Team(g.Key.TeamId, g.Key.Date, g.Key.LocationId, g.Select(a => a.EmployeeId).Distinct().ToArray()))
            .ToArray();

    public static IEnumerable<TeamMember> DisassembleTeam(Team team)
        => team.Employees.Select(e => new TeamMember(team.TeamId, team.Date, team.LocationId, e)).ToArray();

    public static IEnumerable<TeamMember> DisassembleTeams(IEnumerable<Team> teams)
        => teams.SelectMany(DisassembleTeam).ToArray();
}
