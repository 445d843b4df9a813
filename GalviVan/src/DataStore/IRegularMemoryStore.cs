/*
 * Memory store counterpart that adds bulk deletion by a collection of primary keys.
 */
using System;
using System.Collections.Generic;

namespace GalviVan.DataStore;

public interface IRegularMemoryStore <T, PK> : ISeriousMemoryStore<T, PK> 
    where T : class 
    where PK : IEquatable<PK>
{
    void Delete(IEnumerable<PK> deletePKs);
}
