/*
 * Keeps the local field store in step with field add, edit and delete events. Each handler awaits
 * the datastore change first and only then updates the in-memory store. If the datastore call
 * throws, the memory store is left unchanged.
 */
using Yummy.Agronomy;
using GalviVan.DataStore;
using Yummy.Types;

namespace GalviVan.Agronomy;

public class FieldLocalQuery : SimpleLocalQuery<Field, int>, 
                               IAsyncMessageConsumer<FieldAddedEvent>,
                               IAsyncMessageConsumer<FieldEditedEvent>,
                               IAsyncMessageConsumer<FieldDeletedEvent>
{
    public FieldLocalQuery(IBasicDatastore<Field> datastore, IMemoryStore<Field, int> memstore) : base(datastore, memstore)
    {        
    }

    /// <summary>
    /// InsertManyAsync takes a list, so the single added field is wrapped in a one-item list.
    /// </summary>
    public async Task ConsumeAsync(IEnvelope<FieldAddedEvent> message)
    {        
        await datastore.InsertManyAsync(new List<Field>() { message.TBody.Field });
        memstore.AddOrUpdate(message.TBody.Field);
    }

    public async Task ConsumeAsync(IEnvelope<FieldEditedEvent> message)
    {        
        await datastore.UpdateAsync(message.TBody.NewFieldData);
        memstore.AddOrUpdate(message.TBody.NewFieldData);
    }

    public async Task ConsumeAsync(IEnvelope<FieldDeletedEvent> message)
    {
        await datastore.RemoveAsync(message.TBody.Field);
        memstore.Delete(message.TBody.Field);
    }
}
