/*
 * Turns a request to add a fruit size into a FruitSizeAddedEvent through Accept, and wraps the
 * command itself in an envelope with org, user and station.
 */
using System;
using System.Collections.Generic;
using Yummy.Types;

namespace Yummy.List;
public record AddFruitSizeCommand(
	Guid Id,
	string SizeId,
	string Description) : IYummyCommand
	{
		/// <summary>
		/// Accept
		/// </summary>
		public FruitSizeAddedEvent Accept()
		{
			// Each call mints a new Guid, so the event id never equals the command's Id.
			return new FruitSizeAddedEvent(
			Id: Guid.NewGuid(),
			SizeId: SizeId,
			Description: Description,
			EventStream: 104);
		}

		public IEnvelope Envelop(string orgCode, string username, string stationName)
		{
			return Envelope<AddFruitSizeCommand>.Create(this, orgCode, username, stationName);
		}
	}
