/*
 * Uploads QA tray photos from a local folder and announces each one on Service Bus. A background
 * loop scans the folder, waits 10 seconds between passes, and picks up timestamp-named .jpg files.
 * For each one it reads the .meta sidecar, uploads the photo, sends a message, then deletes both
 * files. A consumed UploadQAPictureOperation cuts the wait short. A new connection swaps the
 * sender and restarts the loop if it was running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Yummy.Serialisation;
using Yummy.Types;
using Microsoft.Azure.ServiceBus.Core;
using Microsoft.Azure.ServiceBus;
using Yummy.Performance.Messages;
using Yummy.Central;
using Yummy.Logging;
using Message = Microsoft.Azure.ServiceBus.Message;
using System.Text.RegularExpressions;
using selvalia.PickTrays;

namespace GalviVan.QAPictures
{
    public class QAPicturesSyncer : IAsyncMessageConsumer<UploadQAPictureOperation>
    {
        /// <summary>
        /// Not readonly, because UpdateAzureMessenger replaces it with a newly built sender.
        /// </summary>
        IMessageSender messageSender;
        readonly ILoggerFacade logger;
        readonly string imageFolderPath;
        readonly QAPicturesUploader uploader;
        readonly IYummySerializer serializer = Utils.GetSerializer(SerializationMethod.Json);
        /// <summary>
        /// Holds the pass now running; the loop awaits it before it waits again.
        /// </summary>
        Task currentSyncTask;
        Task loopTask;
        CancellationTokenSource cancel;
        /// <summary>
        /// Replaced at the start of each loop turn; cancelling it ends the current 10-second wait
        /// early.
        /// </summary>
        CancellationTokenSource cancelDelay;

        /// <summary>
        /// Counts the matching photos found by the last scan, including ones that then failed to
        /// sync.
        /// </summary>
        public int Unsynced { get; private set; }

        /// <summary>
        /// Matches a four-digit year, two-digit month and day, a T, six time digits, any character,
        /// three digits, any character and then jpg. The match is not anchored, so a name with text
        /// before the timestamp also counts.
        /// </summary>
        private static readonly Lazy<Regex> timestampRegex = new Lazy<Regex>(() => new Regex(@"[0-9]{4}-[0-1][0-9]-[0-3][0-9]T[0-2][0-9][0-5][0-9][0-5][0-9].[0-9]{3}.jpg", RegexOptions.Compiled));

        public QAPicturesSyncer(IMessageSender messageSender, ILoggerFacade logger, string imageFolderPath, QAPicturesUploader uploader)
        {
            this.messageSender = messageSender;
            this.logger = logger;
            this.imageFolderPath = imageFolderPath;
            this.uploader = uploader;
            Unsynced = 0;
        }

        public void Start()
        {
            cancel = new CancellationTokenSource();
            // The loop is started but not awaited; Start returns at once.
            loopTask = syncLoop(cancel.Token);
        }

        /// <summary>
        /// Cancelling both sources also ends a wait already in progress, so the loop exits without
        /// sitting out the rest of the 10 seconds. A pass already running gets no token and so runs
        /// to the end.
        /// </summary>
        public void Stop()
        {
            if (cancel != null) { cancel.Cancel(); }
            if (cancelDelay != null) { cancelDelay.Cancel(); }
        }

        async Task syncLoop(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                cancelDelay = new CancellationTokenSource();
                currentSyncTask = SyncAllNow();
                await currentSyncTask.ConfigureAwait(false);
                // This checks again after the pass, so a Stop that came during the pass exits
                // before any wait.
                if (cancellationToken.IsCancellationRequested) { break; }
                // If ConsumeAsync cancelled the wait while the pass was running, the wait is
                // skipped and the folder is scanned again at once.
                if (!cancelDelay.Token.IsCancellationRequested)
                {
                    try
                    {
                        await Task.Delay(TimeSpan.FromSeconds(10), cancelDelay.Token);
                    }
                    catch (Exception)
                    {
                        logger.Debug($"EventSyncer syncLoop delay cancelled");
                    }
                }
            }
        }

        /// <summary>
        /// The message's content is not read; it only wakes the loop so new photos are picked up
        /// without waiting.
        /// </summary>
        public Task ConsumeAsync(IEnvelope<UploadQAPictureOperation> env)
        {
            if (cancelDelay != null) { cancelDelay.Cancel(); }
            return Task.CompletedTask;
        }

        public async Task<ResultMessage> SyncAllNow()
        {
            // A missing folder counts as nothing to sync, not as an error.
            if (!Directory.Exists(imageFolderPath))
            {
                return ResultMessage.EmptySuccess;
            }

            var directoryInfo = new DirectoryInfo(imageFolderPath);
            var matchingFiles = directoryInfo.EnumerateFiles().Where(a => timestampRegex.Value.IsMatch(a.Name)).ToList();
            Unsynced = matchingFiles.Count;
            if (Unsynced == 0)
            {
                return ResultMessage.EmptySuccess;
            }
            logger.LogInfo("found {0} unsynced QA pictures", Unsynced);

            for (int i = 0; i < matchingFiles.Count; i++)
            {
                FileInfo rec = matchingFiles[i];
                // The sidecar path comes from replacing .jpg with .meta, so photo X.jpg pairs with
                // X.meta.
                var meta = new FileInfo(rec.FullName.Replace(".jpg", ".meta"));

                if (meta.Exists)
                {
                    try
                    {
                        //metadata.
                        string metaJson;
                        using (StreamReader reader = new StreamReader(meta.FullName))
                        {
                            metaJson = await reader.ReadToEndAsync();
                        }
                        var metadata = serializer.Deserialize<QAMetadataDto>(metaJson);

                        //upload
                        var uploadResult = await uploader.UploadQAPicture(rec.FullName, metadata.TakenAt.DateTime);

                        //send to deep
                        if (uploadResult.SuccessWithValue)
                        {
                            var msg = new PickTrayPhotoUploaded(
                                metadata.MessageId,
                                metadata.FarmCode,
                                metadata.TakenAt,
                                uploadResult.Result,
                                metadata.EmployeeId,
                                metadata.CultivarGuid,
                                metadata.TrayDefinitionId,
                                metadata.BlockId,
                                metadata.StationName
                            );
                            // The label is the message type name, PickTrayPhotoUploaded; the
                            // content type comes from the JSON serializer, or is empty if none is
                            // found.
                            var sbMsg = new Message()
                            {
                                Body = serializer.Serialize(msg),
                                MessageId = msg.MessageId.ToString(),
                                Label = msg.GetType().Name,
                                ContentType = ContentType.GetFromSerializationMethod(serializer.SerializationMethod) ?? ""
                            };

                            // The files are deleted only after the send succeeds. If the upload or
                            // send throws, the catch below leaves both files in place for the next
                            // pass.
                            await messageSender.SendAsync(sbMsg);
                            File.Delete(rec.FullName);
                            File.Delete(meta.FullName);
                            logger.LogInfo("synced qa photo " + rec.Name);
                        }
                        else
                        {
                            // A failed upload leaves both files in place, so the photo is tried
                            // again on the next pass.
                            logger.LogInfo("failed to sync qa photo " + rec.Name + ": " + uploadResult.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                }
                else
                {
                    // The photo stays in the folder and is counted and logged again on every pass
                    // until its sidecar appears.
                    logger.LogInfo("meta file missing for qa photo " + rec.Name);
                }
            }

            logger.LogInfo("QA pictures sync done");
            // Returns success even when some files failed; failures only show in the logs.
            return ResultMessage.EmptySuccess;
        }

        /// <summary>
        /// Builds a new sender for the queue named in the connections, using AMQP over WebSockets
        /// with no retry. It then stops the loop, swaps in the sender and restarts the loop only if
        /// it had been running.
        /// </summary>
        public async Task<ResultMessage> UpdateAzureMessenger(Connections connections)
        {
            logger.Debug("Updating QA Azure Messenger");
            var messageSender = new MessageSender(
                new ServiceBusConnectionStringBuilder(connections.FieldBusSender)
                {
                    EntityPath = connections.DeepFieldQueueName,
                    TransportType = TransportType.AmqpWebSockets
                },
                RetryPolicy.NoRetry);

            // Both sources are set only after Start has run and the loop has begun a turn; a
            // syncer that was never started stays stopped.
            var restart = cancelDelay != null && cancel != null;
            Stop();

            this.messageSender = messageSender;

            if (restart)
            {
                logger.Debug("Restarting the syncing");
                Start();
            }

            return ResultMessage.EmptySuccess;
        }
    }
}
