/*
 * Event carrying both the previous and the new size id of a fruit size, with its description,
 * order and archive flag.
 */
using Yummy.Types;

namespace Yummy.List;

public record FruitSizeUpdatedEvent(
	Guid Id, string OldSizeId,
	string SizeId, string Description,
	int Order, bool IsArchived, 
	int EventStream = 104) : IYummyEvent, IStayLocal
{
	public IEnvelope Envelop(string orgCode, string username, string stationName)
	{
		return Envelope<FruitSizeUpdatedEvent>.Create(this, orgCode, username, stationName);
	}
}
