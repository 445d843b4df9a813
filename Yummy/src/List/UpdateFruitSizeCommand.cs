/*
 * Turns a fruit size change into a FruitSizeUpdatedEvent carrying every field, and can wrap the
 * command in an envelope.
 */
using Yummy.Types;
namespace Yummy.List;
public record UpdateFruitSizeCommand(
	Guid Id, string OldSizeId,
	string SizeId, string Description,
	int Order, bool IsArchived) : IYummyCommand
{
	/// <summary>
	/// Accept
	/// </summary>
	public FruitSizeUpdatedEvent Accept()
	{
		// Arguments are positional, so their order must match the event's parameters; a swap of
		// SizeId and OldSizeId would still compile.
		return new FruitSizeUpdatedEvent(Guid.NewGuid(), OldSizeId, SizeId, Description, Order, IsArchived, 104);
	}

	public IEnvelope Envelop(string orgCode, string username, string stationName)
	{
		return Envelope<UpdateFruitSizeCommand>.Create(this, orgCode, username, stationName);
	}

}
