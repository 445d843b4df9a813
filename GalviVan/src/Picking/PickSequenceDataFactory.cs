/*
 * Builds the pick-sequence storage stack: Create makes one datastore and one memory store, shares
 * them between a new local query and a new sync slave, and returns both. RegisterEvents subscribes
 * that local query only to PickRecordAddedEvent, so added pick records are the only event it
 * receives from the stream.
 */
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Picking;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Picking;

public class PickSequenceDataFactory {
    private readonly string dbPath;
    private readonly YummyWebApiClient apiClient;
    private readonly ILoggerFacade logger;
    private readonly TimeSpan timeOffline, refreshPeriod, keepWindow, keepInMemoryWindow;
    private readonly string thingTitle;
    /// <summary>
    /// Assigned by Create, so RegisterEvents must come after Create; after a second Create, it
    /// subscribes the newest query.
    /// </summary>
    private PickSequenceLocalQuery localQuery;

    public PickSequenceDataFactory(
        string dbPath,
        YummyWebApiClient apiClient,
        ILoggerFacade logger,
        TimeSpan timeOffline,
        TimeSpan refreshPeriod,
        TimeSpan keepWindow,
        TimeSpan keepInMemoryWindow,
        string thingTitle = "Pick sequence") {
        this.dbPath = dbPath;
        this.apiClient = apiClient;
        this.logger = logger;
        this.timeOffline = timeOffline;
        this.refreshPeriod = refreshPeriod;
        this.keepWindow = keepWindow;
        this.keepInMemoryWindow = keepInMemoryWindow;
        this.thingTitle = thingTitle;
    }

    public (PickSequenceLocalQuery LocalQuery, ISyncSlave Slave) Create() {
        var datastore = new PickSequenceDatastore(dbPath, logger, keepWindow);
        // keepWindow is given to both the datastore and the slave, while keepInMemoryWindow goes
        // only to this memory store.
        var memstore = new PickSequenceMemoryStore(keepInMemoryWindow);

        var webQuery = new PickSequenceWebQuery(apiClient, logger);
        localQuery = new PickSequenceLocalQuery(
            datastore,
            memstore
        );
        var slave = new PickSequenceSyncSlave(
            datastore,
            memstore,
            apiClient,
            webQuery,
            logger,
            timeOffline,
            refreshPeriod,
            keepWindow,
            thingTitle
        );

        return (localQuery, slave);
    }

    public void RegisterEvents(IMessageStream messageStream) {
        messageStream.Subscribe<PickRecordAddedEvent>(localQuery);
    }
}
