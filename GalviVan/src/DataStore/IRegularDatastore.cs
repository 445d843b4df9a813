/*
 * Serious datastore with a typed primary key, adding bulk deletion by a collection of keys.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System;

namespace GalviVan.DataStore;

public interface IRegularDatastore<T, PK> : ISeriousDatastore<T>
    where T : class
    where PK : IEquatable<PK> 
{
    Task<bool> DeleteAsync(IEnumerable<PK> deletePKs);
}
