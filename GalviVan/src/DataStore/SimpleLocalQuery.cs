/*
 * Serves whole-set and by-key reads from the in-memory store. While that store is not yet
 * initialized, each call first loads it with the data store's full contents.
 */
namespace GalviVan.DataStore;

using Yummy.Types;

public class SimpleLocalQuery<T, PK> : IBasicQuery<T, PK> 
    where T : class where PK : IEquatable<PK>
{
    protected readonly IBasicDatastore<T> datastore;
    protected readonly IMemoryStore<T, PK> memstore;

    public SimpleLocalQuery(IBasicDatastore<T> datastore, IMemoryStore<T, PK> memstore)
    {
        this.datastore = datastore ?? throw new ArgumentNullException(nameof(datastore));
        this.memstore = memstore ?? throw new ArgumentNullException(nameof(memstore));
    }

    public async Task<IEnumerable<T>> GetAllAsync()
    {
        // Both methods load the same way, so whichever runs first fills the store for the other.
        if (!memstore.Initialized)
        {
            var alltray = await datastore.GetAllAsync();
            memstore.LoadAll(alltray);
        }

        return memstore.GetAll();
    }

    public async Task<T> GetAsync(PK key)
    {
        if (!memstore.Initialized)
        {
            var alltray = await datastore.GetAllAsync();
            memstore.LoadAll(alltray);
        }

        return memstore.Get(key);
    }
}
