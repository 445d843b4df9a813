/*
 * Defines a command to move a location from one region to another, and the event that accepting it
 * produces. Accept copies the location id, both region names and the tag-migration flag into a new
 * event. Each type wraps itself in an envelope tagged with the org code, username and station
 * name.
 */
using System.ComponentModel.DataAnnotations;

namespace Yummy.List;

public class LocationChangedRegionEvent(
    Guid id,
    int locationId,
    string oldRegion,
    string newRegion,
    bool migrateTags) : IYummyEvent
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<LocationChangedRegionEvent>.Create(this, orgCode, username, stationName);
    }

    /// <summary>
    /// Fixed at 5, the same stream the creation and exhume events default to.
    /// </summary>
    public int EventStream => 5;
    public Guid Id => id;
    public int LocationId => locationId;
    public string OldRegion => oldRegion;
    public string NewRegion => newRegion;
    public bool MigrateTags => migrateTags;
}

public class ChangeLocationRegionCommand(
    Guid id,
    int locationId,
    string oldRegion,
    string newRegion,
    bool migrateTags) : IYummyCommand
{
    public LocationChangedRegionEvent Accept()
    {
        // The event gets a fresh Guid, so its Id never equals the command's Id; OldRegion is
        // copied as given and not checked here.
        return new(Guid.NewGuid(), LocationId, OldRegion, NewRegion, MigrateTags);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<ChangeLocationRegionCommand>.Create(this, orgCode, username, stationName);
    }

    public Guid Id => id;
    public int LocationId => locationId;
    public string OldRegion => oldRegion;
    public string NewRegion => newRegion;
    public bool MigrateTags => migrateTags;
}
