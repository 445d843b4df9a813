/*
 * Event recording deletion of one piecemeal record, carrying the event id, the owning batch id and
 * the deleted CustomPieceworkRecord itself. Envelop wraps it with organisation, user and station
 * details, on event stream 30 like the batch events.
 */
using System;
using Yummy.Types;

namespace Yummy.Work;

public class PiecemealRecordDeletedEvent:IYummyEvent {
	private readonly Guid id;
	private readonly Guid batchId;
	private readonly CustomPieceworkRecord record;
	
	public PiecemealRecordDeletedEvent(Guid id, Guid batchId, CustomPieceworkRecord record) 
	{
		this.id = id;
		this.batchId = batchId;
		this.record = record;
	}

	public IEnvelope Envelop(string orgCode, string username, string stationName) {
		return Envelope<PiecemealRecordDeletedEvent>.Create(this, orgCode, username, stationName, null);
	}

	public Guid Id{ get { return id; } }
	
	public Guid BatchId { get { return batchId; } }
	
	public CustomPieceworkRecord Record { get { return record; } }
	
	public int EventStream { get { return 30; } }
	
	
}
