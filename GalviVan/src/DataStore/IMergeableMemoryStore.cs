/*
 * Memory store that can merge a batch of incoming items into its contents.
 */
using System;
using System.Collections.Generic;

namespace GalviVan.DataStore;

public interface IMergeableMemoryStore <T, PK> : IMemoryStore<T, PK> where T : class where PK : IEquatable<PK>
{
    void Merge(IEnumerable<T> incoming);
}
