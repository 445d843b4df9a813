/*
 * Serves field summaries keyed by an int and keeps both the datastore and the memory store in step
 * with field added, edited and deleted events. Each handler builds a FieldSummary from the event's
 * field data and awaits the datastore write before touching the memory store. If the datastore
 * call throws, the memory store is left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Agronomy;
using GalviVan.DataStore;
using Yummy.Types;

namespace GalviVan.Agronomy;

public class FieldSummaryLocalQuery : SimpleLocalQuery<FieldSummary, int>,
    IAsyncMessageConsumer<FieldAddedEvent>,
    IAsyncMessageConsumer<FieldEditedEvent>,
    IAsyncMessageConsumer<FieldDeletedEvent>

{
    public FieldSummaryLocalQuery(IBasicDatastore<FieldSummary> datastore, IMemoryStore<FieldSummary, int> memstore) : base(datastore, memstore)
    {
    }

    public async Task ConsumeAsync(IEnvelope<FieldAddedEvent> message)
    {
        var field = message.TBody.Field;
        FieldSummary summary = new (field.FieldYear, field.FieldNumber, field.CultivarId, field.Location, field.Name);
        // Wraps the single summary in a list because the datastore only offers a bulk insert.
        await this.datastore.InsertManyAsync(new List<FieldSummary>() { summary });
        this.memstore.AddOrUpdate(summary);
    }

    public async Task ConsumeAsync(IEnvelope<FieldEditedEvent> message)
    {
        // Uses the post-edit field data, so the stored summary carries the new values.
        var field = message.TBody.NewFieldData;
        FieldSummary summary = new (field.FieldYear, field.FieldNumber, field.CultivarId, field.Location, field.Name);
        await this.datastore.UpdateAsync(summary);
        this.memstore.AddOrUpdate(summary);
    }

    public async Task ConsumeAsync(IEnvelope<FieldDeletedEvent> message)
    {
        var field = message.TBody.Field;
        FieldSummary summary = new (field.FieldYear, field.FieldNumber, field.CultivarId, field.Location, field.Name);
        await this.datastore.RemoveAsync(summary);
        this.memstore.Delete(summary);
    }
}
