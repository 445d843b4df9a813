/*
 * In-memory store of class items keyed by an equatable primary key. It supports bulk load,
 * add-or-update, delete by item or key, a count and an Initialized flag.
 */
using System;
using System.Collections.Generic;

namespace GalviVan.DataStore;

public interface IMemoryStore <T, PK> where T : class where PK : IEquatable<PK>
{
    T Get(PK key);
    IEnumerable<T> GetAll();
    bool LoadAll(IEnumerable<T> allThings);
    bool Clear();
    bool Delete(T thing);
    bool Delete(PK thingId);
    bool AddOrUpdate(T thing);
    int Count { get; }
    bool Initialized { get; }
}
