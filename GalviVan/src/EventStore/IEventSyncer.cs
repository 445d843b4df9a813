/*
 * Event consumer that syncs events once started and until stopped, reports an unsynced count and
 * the last sync times, and offers SyncAllNow, which can force access.
 */
using System;
using System.Threading.Tasks;
using Yummy.Types;

namespace GalviVan.EventStore;

public interface IEventSyncer : IAsyncMessageConsumer<IYummyEvent>
{
    int Unsynced { get; }
    DateTimeOffset? EventTimeOfLastSyncedEvent { get; }
    DateTimeOffset? LastSyncTime { get; }

    void Start();
    void Stop();
    Task<ResultMessage> SyncAllNow(bool forceAccess = false);
}
