/*
 * Wraps a BatchNumber as an event on stream 50. Envelop passes the batch's Guid to Envelope.Create
 * along with the org, user and station, so the envelope is tied to that batch.
 */
using System;
using Yummy.Types;

namespace Yummy.Packing;

public class BatchNumberCreatedEvent : IYummyEvent
{
    public BatchNumberCreatedEvent(Guid id, BatchNumber batch, int eventStream = 50)
    {
        Id = id;
        Batch = batch;
        EventStream = 50;
    }

    public int EventStream { get; private set; }
    public Guid Id { get; private set; }
    public BatchNumber Batch { get; private set; }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<BatchNumberCreatedEvent>.Create(this,orgCode,username,stationName,Batch.BatchNumberGuid);
    }
}
