/*
 * Uploads events that the local store has not yet synchronised to the central store, one at a
 * time, in the order the store returns them. Start runs a loop that does a pass and then waits 10
 * seconds. ConsumeAsync cuts that wait short whenever an event is published, so new events go out
 * sooner. Each pass first asks the store for the cross-process sync lock, stops at the first
 * failed send, and reports progress on the UI stream under EventUploadSyncJobName. SyncAllNow is a
 * single full pass meant for app exit; it can force the lock and returns the first failure.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Yummy.Central;
using GalviVan.App;
using Yummy.Logging;
using Yummy.Types;


namespace GalviVan.EventStore
{
    public class EventSyncer :IEventSyncer, IAsyncMessageConsumer<IYummyEvent>
    {
        public const string EventUploadSyncJobName = "Sync upload";
        private readonly EventWebClient client;
        private readonly IClientEventStore localStore;
        private readonly IMessageStream uiStream;
        private readonly ILoggerFacade logger;        
        private Task currentSyncTask;
        private Task loopTask;
        private CancellationTokenSource cancel;
        /// <summary>
        /// Recreated for each loop pass; cancelling it only shortens the current wait and never
        /// stops the loop.
        /// </summary>
        private CancellationTokenSource cancelDelay;
        /// <summary>
        /// Identifies this syncer in the store's Process lock table.
        /// </summary>
        private int processId; 

        public EventSyncer(EventWebClient client,IClientEventStore localStore,IMessageStream uiStream,ILoggerFacade logger,int processId)
        {
            this.client = client;
            this.localStore = localStore;
            this.uiStream = uiStream;
            this.logger = logger;
            this.processId = processId;
            this.Unsynced = 0;
            // Starts at construction time rather than null, so it has a value before any event is
            // uploaded.
            this.EventTimeOfLastSyncedEvent = DateTimeOffset.Now;
        }

        public DateTimeOffset? EventTimeOfLastSyncedEvent { get; private set; }

        public DateTimeOffset? LastSyncTime { get; private set; }
        
        public int Unsynced { get; private set; }

        //Interface methods
        public void Start()
        {
            cancel = new CancellationTokenSource();
            loopTask = syncLoop(cancel.Token);
        }

        public void Stop()
        {
            // The delay in syncLoop does not watch the main token, so cancelDelay is also
            // cancelled to wake the loop at once instead of up to 10 seconds later.
            if (cancel != null)
                cancel.Cancel();

            if (cancelDelay != null)
                cancelDelay.Cancel();
        }

        //private
        private async Task syncNow(CancellationToken cancellationToken)
        {
            // A non-forced offer: if another process holds a fresh lock, this pass does nothing.
            bool allowedToRun = await localStore.OfferToSynchronise(processId, false);

            if (!allowedToRun)
                return;

            var unsynced = (await localStore.GetUnsynchronisedEvents()).ToArray();
            this.Unsynced = unsynced.Count();
            ProgressMessage p = new ProgressMessage(EventUploadSyncJobName, 0, "Starting to sync");
            await uiStream.SendAsync(p);

            if (this.Unsynced == 0)
            {
                p = new ProgressMessage(EventUploadSyncJobName, 100, "Nothing to sync");
                await uiStream.SendAsync(p);
                return;
            }

            int progress = 0;
            for (int i = 0; i < unsynced.Length; i++)
            {
                var rec = unsynced[i];
                var result = await client.SendAsync(rec, cancellationToken, 20);
                if (result.Success)
                {
                    await localStore.MarkAsSynchronised(rec.EventId);
                    this.EventTimeOfLastSyncedEvent = rec.EventTime;
                    this.LastSyncTime = DateTimeOffset.Now;
                    this.Unsynced = unsynced.Length - i - 1;
                    // Integer percent of events sent. With 3 events, progress goes 33, 66, 100.
                    progress = ((i + 1) * 100) / unsynced.Length;
                    p = new ProgressMessage(EventUploadSyncJobName, progress, result.Message);
                    await uiStream.SendAsync(p);
                }
                else
                {
                    logger.LogInfo("send event failed: {0}", result.Message);
                    // A progress of -1 marks the failure to the UI.
                    p = new ProgressMessage(EventUploadSyncJobName,-1, result.Message);
                    await uiStream.SendAsync(p);
                }

                // The first failure ends the pass; the remaining events stay unsynced and are
                // retried on the next pass. Cancellation is checked only after each event.
                if (!result.Success || cancellationToken.IsCancellationRequested)
                    break;
            }
            // "Done" is sent only when the last event succeeded. If the 2nd of 3 fails, progress
            // stays at 33 and no "Done" is sent.
            if (progress == 100)
            {
                p = new ProgressMessage(EventUploadSyncJobName, 100, "Done");
                await uiStream.SendAsync(p);
            }
        }


        private async Task syncLoop(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // Created before the pass, so an event consumed during the pass cancels it, and
                // the check below then skips the wait and starts the next pass right away.
                cancelDelay = new CancellationTokenSource();
                this.currentSyncTask = syncNow(cancellationToken);
                await currentSyncTask.ConfigureAwait(false);
                if (cancellationToken.IsCancellationRequested)
                    break;
                if (!cancelDelay.Token.IsCancellationRequested)
                {
                    try
                    {
                        // Cancelling the delay throws TaskCanceledException, which is caught here
                        // so the loop continues.
                        await Task.Delay(TimeSpan.FromSeconds(10), cancelDelay.Token);
                    }
                    catch (Exception _) { logger.Debug("EventSyncer syncLoop delay cancelled"); }
                }
            }
        }


        /// <summary>
        /// The envelope's content is ignored; any consumed event just wakes the loop.
        /// </summary>
        public Task ConsumeAsync(IEnvelope<Yummy.Types.IYummyEvent> env)
        {
            if (cancelDelay != null)
                cancelDelay.Cancel();

            return Task.CompletedTask;
        }

        //Used on Exit
        //****This is a somewhat dangerous method, as it requires unbreakable access to the local event store to work
        //fine.  It is however necessary to synchronise before exiting the app in the unlikely scenario that
        //it is our only chance to push events to the central servers before the device is turned off and replaced
        //with a backup, for instance...

        public async Task<ResultMessage> SyncAllNow(bool forceAccess=false)
        {
            // With forceAccess true, the store treats every Process entry as stale, so the lock is
            // granted.
            var allowed = await localStore.OfferToSynchronise(processId,forceAccess);
            if (!allowed)
                return ResultMessage.Fail("Event store is busy, can't sync");

            var unsynced = (await localStore.GetUnsynchronisedEvents()).ToArray();
            this.Unsynced = unsynced.Count();

            if (unsynced.Count() == 0)
                return ResultMessage.EmptySuccess;

            logger.LogInfo("found {0} unsynced events", unsynced.Length);
            for (int i=0;i<unsynced.Length;i++)
            {
                var rec = unsynced[i];
                // Uses a token that is never cancelled, so only the 20-second timeout limits each
                // send.
                var resp = await client.SendAsync(rec, default(CancellationToken), 20);
                
                if (resp.Success)
                {
                    await localStore.MarkAsSynchronised(rec.EventId);
                    this.EventTimeOfLastSyncedEvent = rec.EventTime;
                    this.LastSyncTime = DateTimeOffset.Now;
                    this.Unsynced = unsynced.Length-i-1;
                    
                }
                else
                {
                    logger.LogInfo("send event failed: {0}", resp.Message);
                    // Returns the failing result at once; events sent before it remain marked as
                    // synchronised.
                    return resp;
                }
            }

            logger.LogInfo("sync done");

            return ResultMessage.EmptySuccess;
        }
    }
}
