/*
 * Holds teams in memory, keyed by team id, date and location together, and builds them up one
 * member at a time. InsertTeamMember adds the employee to the matching team, or creates a team
 * holding only that employee. RemoveTeamMember takes the employee out and drops the team once it
 * has no employees left.
 */
namespace GalviVan.DataStore;
using System.Linq;
using Yummy.Types;

public class TeamMemoryStore : SeriousMemStore<Yummy.Picking.Team, (int, DateTime, int)>
{
    public TeamMemoryStore(TimeSpan keepWindow) : base(a => (a.TeamId, a.Date, a.LocationId), 
        a => a.Date, keepWindow) { }

    public void InsertTeamMember(Yummy.Picking.TeamMember teamMember)
    {
        // Matches on the same three fields as the key selector.
        var existingTeam = allthings.FirstOrDefault(a => a.TeamId == teamMember.TeamId && a.Date == teamMember.Date && a.LocationId == teamMember.LocationId);
        if (existingTeam is not null)
        {
            existingTeam.AddEmployee(teamMember.EmployeeId);
        }
        else
        {
            var newTeam = new Yummy.Picking.Team(teamMember.TeamId, teamMember.Date, teamMember.LocationId, new[] { teamMember.EmployeeId });
            allthings.Add(newTeam);
        }
    }

    public void RemoveTeamMember(Yummy.Picking.TeamMember teamMember)
    {
        var existingTeam = allthings.FirstOrDefault(a => a.TeamId == teamMember.TeamId && a.Date == teamMember.Date && a.LocationId == teamMember.LocationId);
        if (existingTeam is not null)
        {
            existingTeam.RemoveEmployee(teamMember.EmployeeId);
            // Without this step, an empty team would stay in the store.
            if(existingTeam.Employees.Length == 0)
            {
                allthings.Remove(existingTeam);
            }
        }
    }
}
