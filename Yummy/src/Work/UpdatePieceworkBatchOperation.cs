/*
 * Operation asking for a local piecework batch to be updated, carrying its own id and the full
 * batch; Envelop passes the batch's BatchId as the final envelope argument.
 */
using System;
using Yummy.Types;

namespace Yummy.Work;

public class UpdatePieceworkBatchOperation : IYummyOperation
{

	private readonly Guid id;

	public Guid Id { get { return id; } }

	private readonly PieceworkLocalBatch note;

	public PieceworkLocalBatch Note { get { return note; } }

	public UpdatePieceworkBatchOperation( Guid id, PieceworkLocalBatch note) 
	{ 
		this.id = id;
		this.note = note; 
	}

	public IEnvelope Envelop(string orgCode, string username, string stationName)
	{
		return Envelope<UpdatePieceworkBatchOperation>.Create(this, orgCode, username, stationName, note.BatchId);
	}

}
