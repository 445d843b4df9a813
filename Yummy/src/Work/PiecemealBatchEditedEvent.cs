/*
 * Event recording that a piecemeal batch was edited; it carries only the event id and batch id,
 * not the changed values, and Envelop wraps it with organisation, user and station.
 */
using System;
using Yummy.Types;

namespace Yummy.Work;

public class PiecemealBatchEditedEvent:IYummyEvent {
	private readonly Guid id;
	private readonly Guid batchId;
	
	public PiecemealBatchEditedEvent(Guid id, Guid batchId) 
	{
		this.id = id;
		this.batchId = batchId;
	}

	public IEnvelope Envelop(string orgCode, string username, string stationName) {
		return Envelope<PiecemealBatchEditedEvent>.Create(this, orgCode, username, stationName, null);
	}

	public Guid Id{ get { return id; } }
	
	public Guid BatchId { get { return batchId; } }
	
	public int EventStream { get { return 30; } }
	
}
