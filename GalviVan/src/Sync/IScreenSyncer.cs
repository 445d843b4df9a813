/*
 * Syncer for a screen that reports whether its data is ready to read and lists its child syncers.
 */
using System.Collections.Generic;
using Yummy.Sync;

namespace GalviVan.Sync;

public interface IScreenSyncer : ISyncSlave
{
    bool IsReadyToRead { get; }
    IEnumerable<ISyncSlave> ChildSyncers { get; }
}
