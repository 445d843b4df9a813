/*
 * Builds the pick-record storage stack from stored settings: Create makes one on-disk datastore
 * and one in-memory store, hands both to a new local query and a new sync slave, and returns the
 * pair, so reads and sync work on the same stores. RegisterEvents then subscribes that local query
 * to seven pick-record events on a message stream, which keeps the shared stores up to date as
 * events arrive.
 */
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Picking;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Picking;

public class PickRecordDataFactory {
    private readonly string dbPath;
    private readonly YummyWebApiClient apiClient;
    private readonly ILoggerFacade logger;
    private readonly TimeSpan timeOffline, refreshPeriod, keepWindow, keepInMemoryWindow;
    private readonly string thingTitle;
    /// <summary>
    /// Set only by Create and read by RegisterEvents, so Create must run first; a second Create
    /// replaces it, and later registrations use the newest query.
    /// </summary>
    private PickRecordLocalQuery localQuery;

    public PickRecordDataFactory(
        string dbPath,
        YummyWebApiClient apiClient,
        ILoggerFacade logger,
        TimeSpan timeOffline,
        TimeSpan refreshPeriod,
        TimeSpan keepWindow,
        TimeSpan keepInMemoryWindow,
        string thingTitle = "Pick record") {
        this.dbPath = dbPath;
        this.apiClient = apiClient;
        this.logger = logger;
        this.timeOffline = timeOffline;
        this.refreshPeriod = refreshPeriod;
        this.keepWindow = keepWindow;
        this.keepInMemoryWindow = keepInMemoryWindow;
        this.thingTitle = thingTitle;
    }

    public (PickRecordLocalQuery LocalQuery, ISyncSlave Slave) Create() {
        // keepWindow bounds the on-disk store and keepInMemoryWindow the memory store; the same
        // keepWindow is also given to the slave below.
        var datastore = new DataStore.PickRecordDatastore(dbPath, logger, keepWindow);
        var memstore = new DataStore.PickRecordMemoryStore(keepInMemoryWindow);

        var webQuery = new PickRecordWebQuery(apiClient, logger);
        localQuery = new PickRecordLocalQuery(
            datastore,
            memstore
        );
        var slave = new PickRecordSyncSlave(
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
        messageStream.Subscribe<ClientPickRecordDeletedEvent>(localQuery);
        messageStream.Subscribe<PickRecordBlockComboUpdatedEvent>(localQuery);
        messageStream.Subscribe<PickRecordContainerTypeUpdatedEvent>(localQuery);
        messageStream.Subscribe<PickRecordQuantityUpdatedEvent>(localQuery);
        messageStream.Subscribe<PickRecordEmployeeUpdatedEvent>(localQuery);
        messageStream.Subscribe<PickRecordWeightUpdatedEvent>(localQuery);
    }
}
