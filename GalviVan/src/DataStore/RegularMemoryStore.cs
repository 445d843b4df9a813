/*
 * Extends the windowed store with bulk deletion by key, and passes the optional employee selector
 * through to the base store.
 */
using System.Linq;
using Yummy.Picking;

namespace GalviVan.DataStore
{
    public abstract class RegularMemoryStore<T, PK> : SeriousMemStore<T, PK>, IRegularMemoryStore<T, PK>
        where T : class
        where PK : IEquatable<PK>
    {
        public RegularMemoryStore(Func<T, PK> keySelector,
            Func<T, DateTimeOffset> timeSelector,
            TimeSpan keepWindow,
            Func<T, int>? employeeSelector = null) : base(keySelector, timeSelector, keepWindow, employeeSelector)
        {
        }

        public void Delete(IEnumerable<PK> deletePKs)
        {
            // Under the shared lock, each stored item's key is looked up in deletePKs with a
            // linear Contains, so the cost grows with items times keys. Keys with no matching item
            // are ignored.
            lock (lockObj)
                allthings.RemoveAll(a => deletePKs.Contains(keySelector.Invoke(a)));
        }
    }
}
