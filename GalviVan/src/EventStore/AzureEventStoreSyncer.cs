/*
 * Uploads locally stored events to an Azure Service Bus queue, either from a background loop or on
 * demand, and tells the central office when a station has caught up. Start launches syncLoop,
 * which calls syncNow about once a minute; ConsumeAsync cancels the current wait so that a newly
 * raised event triggers an earlier pass. Both syncNow and SyncAllNow first ask the local store for
 * the sync lock by process id. They then send unsynchronised events one at a time, mark each as
 * synchronised after a successful send, and report progress to the UI stream under one job name.
 * Both paths share the client field, which UpdateAzureMessenger can replace by stopping and
 * restarting the loop around the swap.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Yummy.Central;
using GalviVan.App;
using Yummy.Logging;
using Yummy.Types;

namespace GalviVan.EventStore;

public class AzureEventStoreSyncer : IEventSyncer, IAsyncMessageConsumer<IYummyEvent>
{
    /// <summary>
    /// Job name on every ProgressMessage, so the UI sees upload progress from the loop and from
    /// manual syncs under one name.
    /// </summary>
    public const string EventUploadSyncJobName = "Sync upload";
    private AzureServiceBusClient client;
    private readonly string appVersion;
    private readonly IClientEventStore localStore;
    private readonly IMessageStream uiStream;
    private readonly ILoggerFacade logger;
    /// <summary>
    /// Task of the pass the loop is running now; Stop awaits it, so Stop does not log completion
    /// until that pass has ended.
    /// </summary>
    private Task? currentSyncTask;
    private Task loopTask;
    /// <summary>
    /// cancel ends the whole loop; cancelDelay is replaced on each iteration and only cuts short
    /// one one-minute wait.
    /// </summary>
    private CancellationTokenSource cancel, cancelDelay;
    private readonly int processId;
    private readonly string orgCode;
    private readonly string username;
    private readonly string stationName;
    private readonly ConnectionManager connectionManager;
    /// <summary>
    /// Throttles MarkStationAsSyncedAsync to one send per five minutes.
    /// </summary>
    private DateTime lastTimeMarkedAsSynced;
    private DateTime lastTimeValidatedConnections;

    public AzureEventStoreSyncer(AzureServiceBusClient client, string appVersion, IClientEventStore localStore, IMessageStream uiStream,
        ILoggerFacade logger, int processId, string orgCode, string username, string stationName
        , ConnectionManager connectionManager)
    {
        this.client = client;
        this.appVersion = appVersion;
        this.localStore = localStore;
        this.uiStream = uiStream;
        this.logger = logger;
        this.processId = processId;
        this.orgCode = orgCode;
        this.username = username;
        this.stationName = stationName;
        this.connectionManager = connectionManager;
        // Starting five minutes in the past lets the first mark after construction go through
        // instead of being throttled.
        this.lastTimeMarkedAsSynced = DateTime.Now.AddMinutes(-5);
        // Set to now, so the loop's first connection check happens only after ten minutes.
        this.lastTimeValidatedConnections = DateTime.Now;
    }

    /// <summary>
    /// Count of events still to upload in the current pass, updated after each successful send.
    /// </summary>
    public int Unsynced { get; private set; }
    public DateTimeOffset? EventTimeOfLastSyncedEvent { get; private set; }
    public DateTimeOffset? LastSyncTime { get; private set; }

    public void Start()
    {
        logger.Debug("Starting the sync");
        cancel = new CancellationTokenSource();
        loopTask = syncLoop(cancel.Token);
    }

    /// <summary>
    /// Stop sync loop if running
    /// </summary>
    public async void Stop()
    {
        logger.Debug("Stopping the sync");
        // Cancelling both sources makes the loop leave after its current pass and wakes it from
        // any pending one-minute delay.
        cancel?.Cancel();
        cancelDelay?.Cancel();
        if (currentSyncTask != null)
        {
            try
            {
                // Errors from the in-flight pass are logged here rather than thrown, because an
                // async void method has no caller to catch them.
                await currentSyncTask;
            }
            catch (Exception x)
            {
                logger.Error(x);
            }
        }
        logger.Debug("Syncing stopped");
    }

    private async Task syncNow(CancellationToken cancellationToken)
    {
        logger.Debug("Offering to synchronise");
        // Returns false when the store refuses the sync lock; this pass then does nothing and the
        // loop tries again on its next iteration.
        var isLocked = await localStore.OfferToSynchronise(this.processId);
        logger.Debug("Permission to sync granted");
        if (!isLocked)
            return;

        //send progress
        await uiStream.SendAsync(new ProgressMessage(EventUploadSyncJobName,0,"Starting to sync"));

        var unsynced = (await localStore.GetUnsynchronisedEvents()).ToArray();
        logger.Debug("Got unsynced events");
        if (unsynced.Count() == 0)
        {
            logger.Debug("No unsynced");
            // Even with nothing to send, the station is reported as synced with a zero count,
            // subject to the five-minute throttle.
            await MarkStationAsSyncedAsync(0); //no events have ever been sent
            logger.Debug("Marked station as synced");
            await uiStream.SendAsync(new ProgressMessage(EventUploadSyncJobName, 100, "Nothing to sync"));
            return;
        }

        logger.Debug("found {0} unsynced events", unsynced.Length);

        var progress = 0;
        for (var i = 0; i < unsynced.Length; i++)
        {
            var rec = unsynced[i];
            // Events go one at a time with a 10000 ms timeout, in the order the store returns
            // them.
            var result = await client.SendMessageAsync(rec, 10000);
            if (result.Success)
            {
                await localStore.MarkAsSynchronised(rec.EventId);
                this.EventTimeOfLastSyncedEvent = rec.EventTime;
                this.LastSyncTime = DateTimeOffset.Now;
                // Remaining count after this send: with 4 events, success at i = 0 leaves 3 and
                // success at i = 3 leaves 0.
                this.Unsynced = unsynced.Length - i - 1;
                // Integer percentage of events sent so far; with 3 events it goes 33, 66, 100.
                progress = ((i + 1) * 100) / unsynced.Length;
                await uiStream.SendAsync(new ProgressMessage(EventUploadSyncJobName, progress, result.Message));
            }
            else
            {
                logger.Info("send event failed: {0}", result.Message);
                await uiStream.SendAsync(new ProgressMessage(EventUploadSyncJobName, -1, result.Message));
            }
            // A failed send ends the pass, so later events wait for the next pass; cancellation is
            // also checked only between sends, never during one.
            if (!result.Success || cancellationToken.IsCancellationRequested)
            {
                break;
            }
        }

        // Integer division reaches 100 only when i + 1 equals the event count, so the station is
        // marked synced only if every event in this pass was sent.
        if (progress == 100)//all messages sent
        {
            var p = new ProgressMessage(EventUploadSyncJobName, 100, "Done");
            await MarkStationAsSyncedAsync(unsynced.Length);
            await uiStream.SendAsync(p);
        }
    }

    /// <summary>
    /// Background task to loop and sync events regularly
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task syncLoop(CancellationToken cancellationToken)
    {
        while(!cancellationToken.IsCancellationRequested)
        {
            // A fresh source each time means that an event consumed during one wait does not cause
            // every later wait to be skipped.
            cancelDelay = new CancellationTokenSource();

            try
            {
                // Connections are revalidated at most once every ten minutes, always before a sync
                // pass.
                if ((DateTime.Now - lastTimeValidatedConnections).TotalMinutes > 10)
                {
                    await connectionManager.EnsureValidConnections();
                    lastTimeValidatedConnections = DateTime.Now;
                }

                currentSyncTask = syncNow(cancellationToken);
                await currentSyncTask.ConfigureAwait(false);
            }
            catch (Exception x)
            {
                // Any failure in validation or syncing is logged, and the loop carries on to the
                // delay and the next iteration.
                logger.Error(x);
            }
            if(cancellationToken.IsCancellationRequested)
            {
                break;
            }
            // If an event arrived during the pass, cancelDelay is already cancelled, and the loop
            // syncs again at once without waiting.
            if(cancelDelay == null || !cancelDelay.Token.IsCancellationRequested)
            {
                try
                {
                    // Cancelling the delay throws; the exception is caught below, so an early
                    // wake-up simply starts the next pass.
                    await Task.Delay(TimeSpan.FromMinutes(1), cancelDelay.Token);
                }
                catch(Exception) 
                { 
                } //trap
            }
        }
    }

    /// <summary>
    /// Called for each event on the message stream; it does no work itself but wakes the sync loop
    /// so the new event uploads promptly.
    /// </summary>
    public Task ConsumeAsync(IEnvelope<IYummyEvent> env)
    {
        cancelDelay?.Cancel();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Do sync
    /// </summary>
    /// <returns></returns>
    public async Task<ResultMessage> SyncAllNow(bool forceAccess = false)
    {
        // Manual sync: forceAccess is passed to the store's lock request, and unlike the loop this
        // method returns a failure to the caller when the lock is refused or a send fails.
        logger.Debug("Offering to sync");
        var isLocked = await localStore.OfferToSynchronise(this.processId, forceAccess);
        if (!isLocked)
        {
            logger.Debug("Event store is busy, can't sync");
            return ResultMessage.Fail("Event store is busy, can't sync");
        }

        logger.Debug("Permission to sync granted");
        var unsynced = (await localStore.GetUnsynchronisedEvents()).ToArray();
        logger.Debug("Got unsynced events");

        await uiStream.SendAsync(new ProgressMessage(EventUploadSyncJobName, 0, "Starting to sync"));
        if (unsynced.Count() == 0)
        {
            logger.Debug("No unsynced");
            await MarkStationAsSyncedAsync(0); //no events have ever been sent
            logger.Debug("Marked station as synced");
            await Task.Delay(500);
            await uiStream.SendAsync(new ProgressMessage(EventUploadSyncJobName, 100, "Nothing to sync"));
            return ResultMessage.EmptySuccess;
        }

        logger.Info("Found {0} unsynced events", unsynced.Length);

        int progress = 0;
        for (var i = 0; i < unsynced.Length; i++)
        {
            var rec = unsynced[i];
            // Stops at the first failed send and returns its result; events sent before it have
            // already been marked as synchronised.
            var result = await client.SendMessageAsync(rec, 10000);
            if (result.Success)
            {
                await localStore.MarkAsSynchronised(rec.EventId);
                this.EventTimeOfLastSyncedEvent = rec.EventTime;
                this.LastSyncTime = DateTimeOffset.Now;
                this.Unsynced = unsynced.Length - i - 1;
                progress = ((i + 1) * 100) / unsynced.Length;
            }
            else
            {
                logger.Info("Send event failed: {0}", result.Message);
                await uiStream.SendAsync(new ProgressMessage(EventUploadSyncJobName, -1, result.Message)); //fatal error -1
                return result;
            }
            await uiStream.SendAsync(new ProgressMessage(EventUploadSyncJobName, progress, result.Message));
        }
        // Reached only when every event was sent, so the station is marked synced with the full
        // count.
        await MarkStationAsSyncedAsync(unsynced.Length);
        await uiStream.SendAsync(new ProgressMessage(EventUploadSyncJobName, progress, "Done"));
        return ResultMessage.EmptySuccess;
    }

    /// <summary>
    /// Inform central office that station has sent its events
    /// </summary>
    /// <returns></returns>
    private async Task MarkStationAsSyncedAsync(int eventCount)
    {
        // Skips the send when the last recorded mark is under five minutes old; for example, a
        // mark at minute 0 blocks calls until minute 5.
        if(lastTimeMarkedAsSynced > DateTime.Now.AddMinutes(-5))
        {
            return; //don't do this too often
        }
        try
        {
            // The envelope carries the organisation, user and station name; the command carries
            // the event count of the pass and the app version.
            var markrec = new Yummy.Equipment.MarkStationAsSyncedCommand(Guid.NewGuid(), eventCount, this.appVersion,
                DateTime.Now).Envelop(orgCode, username, stationName); //handled in the centre
            // Serialised as protobuf binary; the client re-encodes the record if its own
            // serializer uses another method.
            var r = CommandRecord.FromEnvelope(markrec, Yummy.Serialisation.SerializationMethod.ProtoBufferBinary);
            //send directly to Azure
            var t = DateTime.Now;
            await client.SendMessageAsync(r, 10000);
            var tt = DateTime.Now;
            logger.Debug($"Record sent to Azure for {(tt - t).TotalMilliseconds} ms");
            // Updated only once SendMessageAsync returns, so an exception earlier in this block
            // leaves the throttle open and the next call tries again.
            lastTimeMarkedAsSynced = DateTime.Now;
        }
        catch (Exception x)
        {
            logger.Error(x);
        }
    }

    public async Task<ResultMessage> UpdateAzureMessenger(Connections connections)
    {
        logger.Debug("Updating Azure Messenger");
        // Builds a sender for the field app queue from the supplied connection string, using AMQP
        // over WebSockets and no retries, so a failed send is reported at once and left to the
        // next pass.
        var sbuilder = new Microsoft.Azure.ServiceBus.ServiceBusConnectionStringBuilder(connections.FieldBusSender)
        {
            EntityPath = connections.FieldAppQueueName,
            TransportType = Microsoft.Azure.ServiceBus.TransportType.AmqpWebSockets
        };
        var newclient = new AzureServiceBusClient(Yummy.Serialisation.Utils.GetSerializer(Yummy.Serialisation.SerializationMethod.ProtoBufferBinary), new Microsoft.Azure.ServiceBus.Core.MessageSender(sbuilder, Microsoft.Azure.ServiceBus.RetryPolicy.NoRetry), logger);

        // cancel and cancelDelay are set only by Start and the loop and are never cleared, so this
        // is true once the loop has ever been started.
        var wasRunning = cancelDelay != null && cancel != null;
        // Stop cancels the old loop's token sources; Start then creates new ones, so the restarted
        // loop sends through the new client.
        this.Stop();

        this.client = newclient;

        if (wasRunning)
        {
            logger.Debug("Restarting the syncing");
            this.Start();
        }

        return ResultMessage.EmptySuccess;
    }
}
