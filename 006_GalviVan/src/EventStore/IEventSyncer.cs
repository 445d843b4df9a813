using System;
using System.Threading.Tasks;
using Telvovo.Types;

namespace GalviVan.EventStore;

/// <summary>
/// Sends local events to the server and reports how far syncing has got.
/// </summary>
public interface IEventSyncer : IAsyncMessageConsumer<ITelvovoEvent>
{
    int Unsynced { get; }
    /// <summary>
    /// Null until an event has been synced.
    /// </summary>
    DateTimeOffset? EventTimeOfLastSyncedEvent { get; }
    DateTimeOffset? LastSyncTime { get; }

    void Start();
    void Stop();
    Task<ResultMessage> SyncAllNow(bool forceAccess = false);
}
