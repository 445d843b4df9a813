using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using GalviVan.App;
using GalviVan.EventStore;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Sync;
using Yummy.Types;

namespace Yummy.WpfShell.Common
{
    /// <summary>
    /// Sync panel of the shell: one row per data syncer, the overall pull status and the event
    /// upload progress. Start is what sets the background pulls and the event upload going.
    /// </summary>
    public class SyncStatusViewModel : BindableBase
    {
        private readonly ISyncMaster syncMaster;
        private readonly IEventSyncer eventSyncer;
        private readonly ILoggerFacade logger;

        /// <summary>
        /// Design-time instance with no syncers.
        /// </summary>
        public SyncStatusViewModel()
        {
            Syncers = new ObservableCollection<SyncInfoViewModel>();
            Overall = new SyncStatusVM("Sync", SyncerStatus.UpToDate, "", 0);
            Upload = new SyncStatusVM(EventSyncer.EventUploadSyncJobName, SyncerStatus.UpToDate, "", 0);
        }

        public SyncStatusViewModel(ISyncMaster syncMaster, IEventSyncer eventSyncer, IMessageStream uiStream, ILoggerFacade logger)
        {
            this.syncMaster = syncMaster ?? throw new ArgumentNullException(nameof(syncMaster));
            this.eventSyncer = eventSyncer ?? throw new ArgumentNullException(nameof(eventSyncer));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            Syncers = new ObservableCollection<SyncInfoViewModel>(syncMaster.Syncers.Select(s => new SyncInfoViewModel(s)));
            Overall = new SyncStatusVM("Sync", syncMaster.SyncStatus, "", 0);
            Upload = new SyncStatusVM(EventSyncer.EventUploadSyncJobName, SyncerStatus.UpToDate, "", 0);

            syncMaster.SyncStatusChanged.Subscribe(s => Overall.Status = s);
            syncMaster.SyncStatusChangedDetailed.Subscribe(d =>
                Syncers.FirstOrDefault(r => r.Slave == d.Item1)?.UpdateInfo(d.Item2, d.Item3));
            uiStream?.Subscribe<ProgressMessage>(env =>
            {
                var p = env.TBody;
                if (p.Job != EventSyncer.EventUploadSyncJobName) return;
                // EventSyncer reports -1 for a failed send and 100 when all is sent.
                Upload.Status = p.ProgressPercent < 0 ? SyncerStatus.NeedToSync
                              : p.ProgressPercent >= 100 ? SyncerStatus.UpToDate : SyncerStatus.Syncing;
                Upload.Progress = p.ProgressPercent;
                Upload.Message = p.Message;
            });
        }

        public ObservableCollection<SyncInfoViewModel> Syncers { get; }
        public SyncStatusVM Overall { get; }
        public SyncStatusVM Upload { get; }

        /// <summary>
        /// Starts the event upload and the background pull loop, and returns when the loop's first
        /// pull has finished. A failure is logged and shown, never thrown, so the shell still opens.
        /// </summary>
        public async Task Start()
        {
            if (syncMaster == null) return;
            try
            {
                eventSyncer.Start();
                var loop = syncMaster.KeepSyncersUpdated();
                _ = loop.ContinueWith(t => logger.Error(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                // Joins the pull the loop has just begun instead of starting a second one.
                var first = await syncMaster.PullChanges();
                Overall.Message = first.Success ? "" : first.Message;
            }
            catch (Exception e)
            {
                logger.Error(e);
                Overall.Message = e.Message;
            }
        }
    }
}
