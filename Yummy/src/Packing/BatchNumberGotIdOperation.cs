/*
 * Records that the batch with a given Guid received an integer batch number, carrying the
 * operation id, the batch Guid and the new number. Unlike the batch events, Envelop passes no
 * batch Guid to Envelope.Create.
 */
using System;
using Yummy.Types;

namespace Yummy.Packing;

public class BatchNumberGotIdOperation: IYummyOperation
{
    private readonly Guid id;
    private readonly Guid batchGuid;
    private readonly int newBatchId;

    public BatchNumberGotIdOperation(Guid id, Guid batchGuid, int newBatchId)
    {
        this.id = id;
        this.batchGuid = batchGuid;
        this.newBatchId = newBatchId;
    }

    public Guid Id => id;
    public Guid BatchGuid => batchGuid;
    public int NewBatchId => newBatchId;

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<BatchNumberGotIdOperation>.Create(this,orgCode,username,stationName);
    }
}
