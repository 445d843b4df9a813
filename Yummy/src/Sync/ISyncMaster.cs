using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Sync
{
    /// <summary>
    /// Values are numbered from 0; UpToDate is 0, which is the default.
    /// </summary>
    public enum SyncerStatus
    {
        UpToDate = 0, NeedToSync = 1, Syncing = 2, MustSync = 3, Unauthorized = 4, 
        // Names the syncers use for the same states.
        Success = UpToDate, Synced = UpToDate, OK = UpToDate, Idle = UpToDate, Connected = UpToDate,
        OutOfDate = NeedToSync, ReadyToSync = NeedToSync, NotInitialized = NeedToSync, Unknown = NeedToSync, Offline = NeedToSync,
        Downloading = Syncing, Refreshing = Syncing, Processing = Syncing, SlaveBusy = Syncing, Initializing = Syncing,
        Crisis = MustSync, Error = MustSync, NotGood = MustSync, Warning = MustSync,
        NotConnected = Unauthorized,
    }

    public interface ISyncMaster: IDisposable
    {
        /// <summary>
        /// The per-data syncers this master coordinates.
        /// </summary>
        IEnumerable<ISyncSlave> Syncers { get; }

        /// <summary>
        /// Pull all data for syncing using <see cref="ISyncSlave.PullAll"/>
        /// <br/>
        /// Returns if the call succed as well as a list of changes done per Created
        /// and Deleted keys.
        /// <br/>
        /// Also checks if erroneous Keys are to be caught.
        /// </summary>
        /// <returns></returns>
        Task<ResultMessage> PullAll();

        /// <summary>
        /// Pull all changes after the Max Version has been found
        /// using <see cref="IProperSyncer{T}"/>
        /// <br/>
        /// Returns if the call succed as well as a list of changes done per Created,
        /// Deleted and Updated keys
        /// <br/>
        /// Also checks if erroneous Keys are to be caught.
        /// </summary>
        /// <returns></returns>
        Task<ResultMessage> PullChanges();

        /// <summary>
        /// Calls Pullall as well as wiping the local data.
        /// </summary>
        Task<ResultMessage> HardReset();

        /// <summary>
        /// Any queries that need to stay up to date will handle the actual update (pull basically).
        /// </summary>
        /// <returns></returns>
        Task KeepSyncersUpdated();

        /// <summary>
        /// Stops syncing of all syncers. 
        /// </summary>
        /// <returns></returns>
        Task StopSyncer();

        /// <summary>
        /// (SyncerStatus.Syncing, syncerName, message)
        /// (SyncerStatus.UpToDate, syncerName, message)
        /// (SyncerStatus.NeedToSync, syncerName, message)
        /// (SyncerStatus.MustSync, syncerName, message)
        /// (SyncerStatus.Unauthorized, syncerName, message)
        /// </summary>
        /// <value></value>
        IObservable<SyncerStatus> SyncStatusChanged { get; }

        /// <summary>
        /// Each status change carries the syncer that raised it and a message.
        /// </summary>
        IObservable<(ISyncSlave, SyncerStatus, string)> SyncStatusChangedDetailed { get; }

        /// <summary>
        /// Fires with the data type whose local data changed.
        /// </summary>
        IObservable<Type> DataChanged { get; }

        SyncerStatus SyncStatus { get; }

        /// <summary>
        /// Callers should check this before using an instance that may have been disposed.
        /// </summary>
        bool IsDisposed { get; }
    }
}
