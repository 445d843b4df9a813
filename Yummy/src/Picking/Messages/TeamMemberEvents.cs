/*
 * Events of picking-team membership. TeamMemberAddedEvent carries the new TeamMember row, and
 * MemberChangedTeamsEvent carries the rows from before and after the move.
 */
using System;
using Yummy.Types;

namespace Yummy.Picking.Messages;

/// <summary>
/// An employee joined a picking team.
/// </summary>
public class TeamMemberAddedEvent : IYummyEvent
{
    /// <summary>
    /// The event stream is Picking unless the caller passes another.
    /// </summary>
    public TeamMemberAddedEvent(Guid id, TeamMember teamMember, int eventStream = YummyEventStreams.Picking)
    {
        Id = id;
        TeamMember = teamMember;
        EventStream = eventStream;
    }

    public Guid Id { get; private set; }
    public TeamMember TeamMember { get; private set; }
    public int EventStream { get; private set; }

    /// <summary>
    /// Wraps the event with the organisation code, user name and station name through
    /// Envelope&lt;T&gt;.Create, typed to this class.
    /// </summary>
    public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<TeamMemberAddedEvent>.Create(this, orgCode, username, stationName);
}

/// <summary>
/// An employee moved from one picking team to another.
/// </summary>
public class MemberChangedTeamsEvent : IYummyEvent
{
    /// <summary>
    /// The old and new rows are stored as given; nothing here checks that they name the same
    /// employee.
    /// </summary>
    public MemberChangedTeamsEvent(Guid id, TeamMember oldTeamMember, TeamMember newTeamMember, int eventStream = YummyEventStreams.Picking)
    {
        Id = id;
        OldTeamMember = oldTeamMember;
        NewTeamMember = newTeamMember;
        EventStream = eventStream;
    }

    public Guid Id { get; private set; }
    public TeamMember OldTeamMember { get; private set; }
    public TeamMember NewTeamMember { get; private set; }
    public int EventStream { get; private set; }

    public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<MemberChangedTeamsEvent>.Create(this, orgCode, username, stationName);
}
