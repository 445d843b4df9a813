/*
 * Creates a local query and a syncer as a pair for one kind of data keyed by PK.
 */
using GalviVan.DataStore;
using Yummy.Sync;

namespace GalviVan;
using System;

public interface ISimpleDataFactory<T, PK> where T : class where PK : IEquatable<PK>
{
    (SimpleLocalQuery<T, PK> localQuery, ISyncSlave syncer) Create();
}
