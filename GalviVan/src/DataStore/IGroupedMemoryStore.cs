/*
 * Memory store that can also return the items sharing a group key of type GPK.
 */
using System;
using System.Collections.Generic;

namespace GalviVan.DataStore;

public interface IGroupedMemoryStore<T, PK, GPK> : IMemoryStore<T, PK>
    where PK : IEquatable<PK>
    where T : class
{
    IEnumerable<T> GetGroup(GPK groupKey);
}
