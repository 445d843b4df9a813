/*
 * Event recording that a fruit size was added, marked IStayLocal, which wraps itself in an
 * envelope with org, user and station.
 */
using Yummy.Types;

namespace Yummy.List;

/// <summary>
/// EventStream defaults to 104, the same value AddFruitSizeCommand.Accept passes explicitly.
/// </summary>
public record FruitSizeAddedEvent(Guid Id,
                                  string SizeId,
                                  string Description,
                                  int EventStream = 104) : IYummyEvent, IStayLocal
	{
		public IEnvelope Envelop(string orgCode, string username, string stationName)
		{
			return Envelope<FruitSizeAddedEvent>.Create(this, orgCode, username, stationName);
		}
	}
