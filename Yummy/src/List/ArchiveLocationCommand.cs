/*
 * Turns an archive request for one location into a LocationArchivedEvent, and can wrap the command
 * in an envelope for sending.
 */
using Yummy.Types;
namespace Yummy.List;

public record ArchiveLocationCommand(Guid Id, int LocationId) : IYummyCommand
{
	/// <summary>
	/// Accept
	/// </summary>
	public LocationArchivedEvent Accept()
	{
		// The event gets a fresh Guid, and its stream value equals the event's default of 5.
		return new LocationArchivedEvent(Guid.NewGuid(), LocationId, 5);
	}

	public IEnvelope Envelop(string orgCode, string username, string stationName)
	{
		return Envelope<ArchiveLocationCommand>.Create(this, orgCode, username, stationName);
	}
}
