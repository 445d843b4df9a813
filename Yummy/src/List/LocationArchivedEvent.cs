/*
 * Event recording that the location with the given int id was archived; it wraps itself in an
 * envelope.
 */
using Yummy.Types;

namespace Yummy.List;

public record LocationArchivedEvent(
	Guid Id,
	int LocationId, int EventStream = 5) : IYummyEvent, IStayLocal
{
	public IEnvelope Envelop(string orgCode, string username, string stationName)
	{
		return Envelope<LocationArchivedEvent>.Create(this, orgCode, username, stationName);
	}

}
