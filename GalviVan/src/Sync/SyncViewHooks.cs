/*
 * Two bindable view models for showing sync state. SyncInfoViewModel copies one slave's title and
 * status when constructed, and after that changes only through UpdateInfo, which raises
 * notifications for status and message together. SyncStatusVM has settable title, progress, status
 * and message, and derives three boolean flags from status.
 */
using System;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Sync
{
    public class SyncInfoViewModel : BindableBase
    {
        public ISyncSlave Slave { get; private set; }
        public string Title { get; private set; }
        public SyncerStatus SyncerStatus { get; private set; }

        public string Message { get; private set; }
        
        public SyncInfoViewModel(ISyncSlave slave)
        {
            this.Slave = slave;
            this.Title = slave.Title;
            this.SyncerStatus = slave.SyncroStatus;
            this.Message = string.Empty;
        }

        /// <summary>
        /// The properties have private setters, so this is the only way to change them after
        /// construction; Title is never re-read from the slave.
        /// </summary>
        public void UpdateInfo(SyncerStatus newStatus, string message)
        {
            this.SyncerStatus = newStatus;
            this.Message = message;

            OnPropertyChanged(nameof(SyncerStatus));
            OnPropertyChanged(nameof(Message));
        }

    }

    public class SyncStatusVM : BindableBase
    {
        private string title;
        private int progress;
        private SyncerStatus status;
        private string message;

        public SyncStatusVM(string title, SyncerStatus status, string message, int progress)
        {
            this.title = title;
            this.status = status;
            this.message = message;
            this.progress = progress;
        }

        public string Title { get { return title; } set { title = value; OnPropertyChanged(nameof(Title)); } }
        public int Progress { get { return progress; } set { progress = value; OnPropertyChanged(nameof(Progress)); } }
        public SyncerStatus Status
        {
            get { return status; }
            set
            {
                status = value;
                OnPropertyChanged(nameof(Status));
                // Also update the constructed properties
                OnPropertyChanged(nameof(IsSyncing));
                // The derived flags have no setters of their own, so without these notifications a
                // bound view would keep showing stale flag values.
                OnPropertyChanged(nameof(SyncedGood));
                OnPropertyChanged(nameof(SyncedBad));
            }
        }

        public bool IsSyncing => Status == SyncerStatus.Syncing;
        public bool SyncedGood => Status == SyncerStatus.Synced;
        /// <summary>
        /// Any status other than Syncing or Synced counts as bad, e.g. both Error and Warning set
        /// SyncedBad.
        /// </summary>
        public bool SyncedBad => (!IsSyncing) && !SyncedGood;

        public string Message { get { return message; } set { message = value; OnPropertyChanged(nameof(Message)); } }


    }
}
