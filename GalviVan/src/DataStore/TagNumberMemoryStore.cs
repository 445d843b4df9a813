/*
 * Memory store of tag numbers keyed by their integer Id.
 */
namespace GalviVan.DataStore;

using Yummy.Work;

public class TagNumberMemoryStore : BasicMemStore<TagNumber, int>
{
    public TagNumberMemoryStore() : base(a => a.Id) { }
}
