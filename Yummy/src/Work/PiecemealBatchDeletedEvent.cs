/*
 * Event recording that a piecemeal batch was deleted, carrying an event id and the batch id;
 * Envelop wraps it with organisation, user and station details for stream 30.
 */
using System;
using Yummy.Types;

namespace Yummy.Work;

public class PiecemealBatchDeletedEvent:IYummyEvent {
	private readonly Guid id;
	private readonly Guid batchId;
	
	public PiecemealBatchDeletedEvent(Guid id, Guid batchId) 
	{
		this.id = id;
		this.batchId = batchId;
	}

	public IEnvelope Envelop(string orgCode, string username, string stationName) {
		return Envelope<PiecemealBatchDeletedEvent>.Create(this, orgCode, username, stationName, null);
	}

	public Guid Id{ get { return id; } }
	
	public Guid BatchId { get { return batchId; } }
	
	public int EventStream { get { return 30; } }
	
	
}
