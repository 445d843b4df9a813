/*
 * Declares one concrete sync slave per synced entity type. Each is a thin subclass that fixes the
 * entity and key types on one of four generic bases and forwards its constructor arguments. The
 * base decides the constructor shape: the timeframe and regular bases take a keep window, the
 * basic base does not, and the sequence base takes an optional keep window plus two selector
 * lambdas supplied here. No subclass adds fields or methods, so all sync behaviour lives in the
 * bases.
 */
using GalviVan.App;

namespace GalviVan.Sync
{
    /// <summary>
    /// Team records use a three-part tuple key. The memstore parameter names the elements
    /// likenessId, time and missionLeaderLikenessId. Tuple names are not part of the type, so it
    /// still matches the unnamed tuple in the base type argument.
    /// </summary>
    public class TeamSyncSlave : TimeframeSyncSlave<Yummy.Picking.Team, (int, DateTime, int)>
    {
        public TeamSyncSlave(DataStore.ISeriousDatastore<Yummy.Picking.Team> store, DataStore.ISeriousMemoryStore<Yummy.Picking.Team, (int likenessId, DateTime time, int missionLeaderLikenessId)> memstore, YummyWebApiClient webApiClient, Yummy.Sync.ITimeframeQuery<Yummy.Picking.Team> query, Yummy.Logging.ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, TimeSpan keepWindow, string title) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, keepWindow, title)
        {
        }
    }
    /// <summary>
    /// Uses the same timeframe base and constructor shape as the team slave, with a plain Guid key
    /// instead of a tuple.
    /// </summary>
    public class WarningSyncSlave : TimeframeSyncSlave<Yummy.Performance.Warning, Guid>
    {
        public WarningSyncSlave(DataStore.ISeriousDatastore<Yummy.Performance.Warning> store, DataStore.ISeriousMemoryStore<Yummy.Performance.Warning, Guid> memstore, YummyWebApiClient webApiClient, Yummy.Sync.ITimeframeQuery<Yummy.Performance.Warning> query, Yummy.Logging.ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, TimeSpan keepWindow, string title) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, keepWindow, title)
        {
        }
    }
    /// <summary>
    /// First of the regular-base slaves: its datastore and query interfaces carry the Guid key type
    /// as a second generic argument, unlike the serious and basic store interfaces.
    /// </summary>
    public class PickSequenceSyncSlave : RegularSyncSlave<Yummy.Picking.PickSequence, Guid>
    {
        public PickSequenceSyncSlave(DataStore.IRegularDatastore<Yummy.Picking.PickSequence, Guid> store, DataStore.IRegularMemoryStore<Yummy.Picking.PickSequence, Guid> memstore, YummyWebApiClient webApiClient, Yummy.Sync.IRegularQuery<Yummy.Picking.PickSequence, Guid> query, Yummy.Logging.ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, TimeSpan keepWindow, string title) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, keepWindow, title)
        {
        }
    }
    /// <summary>
    /// Identical in shape to the pick sequence slave apart from the entity type, so any change to
    /// the regular base constructor must be mirrored in all four regular slaves.
    /// </summary>
    public class PickTraySyncSlave : RegularSyncSlave<Yummy.Picking.PickTray, Guid>
    {
        public PickTraySyncSlave(DataStore.IRegularDatastore<Yummy.Picking.PickTray, Guid> store, DataStore.IRegularMemoryStore<Yummy.Picking.PickTray, Guid> memstore, YummyWebApiClient webApiClient, Yummy.Sync.IRegularQuery<Yummy.Picking.PickTray, Guid> query, Yummy.Logging.ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, TimeSpan keepWindow, string title) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, keepWindow, title)
        {
        }
    }
    /// <summary>
    /// Pick records follow the same Guid-keyed regular pattern and pass keepWindow straight through
    /// to the base.
    /// </summary>
    public class PickRecordSyncSlave : RegularSyncSlave<Yummy.Picking.PickRecord, Guid>
    {
        public PickRecordSyncSlave(DataStore.IRegularDatastore<Yummy.Picking.PickRecord, Guid> store, DataStore.IRegularMemoryStore<Yummy.Picking.PickRecord, Guid> memstore, YummyWebApiClient webApiClient, Yummy.Sync.IRegularQuery<Yummy.Picking.PickRecord, Guid> query, Yummy.Logging.ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, TimeSpan keepWindow, string title) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, keepWindow, title)
        {
        }
    }


    /// <summary>
    /// Takes the concrete PackingPunnetDatastore, PackingPunnetMemStore and PunnetIssueWebQuery
    /// classes instead of interfaces, so callers must supply exactly these types, and they must
    /// convert to the base's store and query parameter types to compile.
    /// </summary>
    public class PackingPunnetSyncSlave : RegularSyncSlave<Yummy.Packing.PunnetIssue.PackingPunnet, Guid>
    {
        public PackingPunnetSyncSlave(DataStore.PackingPunnetDatastore store, 
                                      DataStore.PackingPunnetMemStore memstore, 
                                      YummyWebApiClient apiClient, 
                                      Packing.PunnetIssue.PunnetIssueWebQuery query, 
                                      Yummy.Logging.ILoggerFacade logger, 
                                      TimeSpan maxTimeOffline, 
                                      TimeSpan refreshPeriod, 
                                      TimeSpan keepWindow,
                                      string title)
        : base(store, memstore, apiClient, query, logger, maxTimeOffline, refreshPeriod, keepWindow, title)
        {
        }
    }


    /// <summary>
    /// A basic-base slave, so it takes no keep window; fruit sizes are keyed by string rather than
    /// by a number or Guid.
    /// </summary>
    public class FruitSizeSyncSlave : BasicSyncSlave<Yummy.List.FruitSize, string>
    {
        public FruitSizeSyncSlave(DataStore.FruitSizeDataStore store, DataStore.FruitSizeMemoryStore memstore, YummyWebApiClient apiClient, Lists.FruitSizeWebQuery webQuery, Yummy.Logging.ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string title) : base(store, memstore, apiClient, webQuery, logger, maxTimeOffline, refreshPeriod, title)
        {
        }
    }
    /// <summary>
    /// Fruit grades use an int key and, like fruit sizes, bind to concrete datastore, memory store
    /// and web query classes.
    /// </summary>
    public class FruitGradeSyncSlave : BasicSyncSlave<Yummy.List.FruitGrade, int>
    {
        public FruitGradeSyncSlave(DataStore.FruitGradeDataStore store, DataStore.FruitGradeMemoryStore memstore, YummyWebApiClient apiClient, Lists.FruitGradeWebQuery webQuery, Yummy.Logging.ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string title) : base(store, memstore, apiClient, webQuery, logger, maxTimeOffline, refreshPeriod, title)
        {
        }
    }
    /// <summary>
    /// Punnet types follow the fruit grade pattern: int key, concrete store and query classes, no
    /// keep window.
    /// </summary>
    public class PunnetTypeSyncSlave : BasicSyncSlave<Yummy.List.PunnetType, int>
    {
        public PunnetTypeSyncSlave(DataStore.PunnetTypeDataStore store, DataStore.PunnetTypeMemoryStore memstore, YummyWebApiClient apiClient, Lists.PunnetTypeWebQuery webQuery, Yummy.Logging.ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string title) : base(store, memstore, apiClient, webQuery, logger, maxTimeOffline, refreshPeriod, title)
        {
        }
    }

    /// <summary>
    /// Returns to the interface-typed basic pattern, with an IMemoryStore keyed by int and an
    /// IBasicSyncQuery.
    /// </summary>
    public class EmployeeHourlyPayRateSyncSlave : BasicSyncSlave<Yummy.Employees.EmployeeHourlyPayRate, int>
    {
        public EmployeeHourlyPayRateSyncSlave(DataStore.IBasicDatastore<Yummy.Employees.EmployeeHourlyPayRate> store, DataStore.IMemoryStore<Yummy.Employees.EmployeeHourlyPayRate, int> memstore, YummyWebApiClient webApiClient, Yummy.Sync.IBasicSyncQuery<Yummy.Employees.EmployeeHourlyPayRate> query, Yummy.Logging.ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string title) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, title)
        {
        }
    }
    /// <summary>
    /// The only sequence-base slave. Its keepWindow is nullable, and the constructor supplies two
    /// lambdas, one returning Id.Value as the Guid key and one returning TimeAssigned, so the
    /// entity must expose both members with matching types.
    /// </summary>
    public class WorkerTagLocalHistorySyncSlave : SequenceSyncSlave<Work.WorkerTagLocalHistory, Guid>
    {
        public WorkerTagLocalHistorySyncSlave(DataStore.ISeriousDatastore<Work.WorkerTagLocalHistory> store, DataStore.ISeriousMemoryStore<Work.WorkerTagLocalHistory, Guid> memstore, YummyWebApiClient webApiClient, Yummy.Sync.ISequenceQuery<Work.WorkerTagLocalHistory> query, Yummy.Logging.ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, TimeSpan? keepWindow, string title) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, keepWindow, a => a.Id.Value, a => a.TimeAssigned, title)
        {
        }
    }
    /// <summary>
    /// The only slave that fixes its own title: it has no title parameter and always passes the
    /// literal Tag numbers to the base.
    /// </summary>
    public class TagNumberSyncSlave : BasicSyncSlave<Yummy.Work.TagNumber, int>
    {
        public TagNumberSyncSlave(DataStore.IBasicDatastore<Yummy.Work.TagNumber> store, DataStore.IMemoryStore<Yummy.Work.TagNumber, int> memstore, YummyWebApiClient webApiClient, Yummy.Sync.IBasicSyncQuery<Yummy.Work.TagNumber> query, Yummy.Logging.ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, "Tag numbers")
        {
        }
    }
    /// <summary>
    /// Vehicles are the only basic-base slave keyed by Guid; the other basic slaves use int, string
    /// or tuple keys.
    /// </summary>
    public class VehiclesSyncSlave : BasicSyncSlave<Yummy.Equipment.Vehicle, Guid>
    {
        public VehiclesSyncSlave(DataStore.IBasicDatastore<Yummy.Equipment.Vehicle> store, DataStore.IMemoryStore<Yummy.Equipment.Vehicle, Guid> memstore, YummyWebApiClient webApiClient, Yummy.Sync.IBasicSyncQuery<Yummy.Equipment.Vehicle> query, Yummy.Logging.ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string title) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, title)
        {
        }
    }
    /// <summary>
    /// Warning types are keyed by int, separate from the Guid-keyed warning records handled by the
    /// timeframe slave above.
    /// </summary>
    public class WarningTypeSyncSlave : BasicSyncSlave<Yummy.List.WarningType, int>
    {
        public WarningTypeSyncSlave(DataStore.IBasicDatastore<Yummy.List.WarningType> store, DataStore.IMemoryStore<Yummy.List.WarningType, int> memstore, YummyWebApiClient webApiClient, Yummy.Sync.IBasicSyncQuery<Yummy.List.WarningType> query, Yummy.Logging.ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string title) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, title)
        {
        }
    }
    /// <summary>
    /// Locations use the plain interface-typed basic pattern, with an int key and a title supplied
    /// by the caller.
    /// </summary>
    public class LocationSyncSlave : BasicSyncSlave<Yummy.List.Location, int>
    {
        public LocationSyncSlave(DataStore.IBasicDatastore<Yummy.List.Location> store, DataStore.IMemoryStore<Yummy.List.Location, int> memstore, YummyWebApiClient webApiClient, Yummy.Sync.IBasicSyncQuery<Yummy.List.Location> query, Yummy.Logging.ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string title) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, title)
        {
        }
    }
    /// <summary>
    /// Tray definitions use the same int-keyed basic pattern; construction differs from the
    /// location slave only in the entity type.
    /// </summary>
    public class TrayDefinitionSyncSlave : BasicSyncSlave<Yummy.Picking.TrayDefinition, int>
    {
        public TrayDefinitionSyncSlave(DataStore.IBasicDatastore<Yummy.Picking.TrayDefinition> store, DataStore.IMemoryStore<Yummy.Picking.TrayDefinition, int> memstore, YummyWebApiClient webApiClient, Yummy.Sync.IBasicSyncQuery<Yummy.Picking.TrayDefinition> query, Yummy.Logging.ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string title) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, title)
        {
        }
    }
    /// <summary>
    /// Fields are keyed by int, as are field summaries, while rows within a field need the
    /// composite key below.
    /// </summary>
    public class FieldsSyncSlave : BasicSyncSlave<Yummy.Agronomy.Field, int>
    {
        public FieldsSyncSlave(DataStore.IBasicDatastore<Yummy.Agronomy.Field> store, DataStore.IMemoryStore<Yummy.Agronomy.Field, int> memstore, YummyWebApiClient webApiClient, Yummy.Sync.IBasicSyncQuery<Yummy.Agronomy.Field> query, Yummy.Logging.ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string title) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, title)
        {
        }
    }
    /// <summary>
    /// Rows are keyed by the pair (fieldId, rowIndex). Tuples compare element by element, so field
    /// 3 row 7 and field 7 row 3 are different keys.
    /// </summary>
    public class FieldRowSyncSlave : BasicSyncSlave<Yummy.Agronomy.FieldRow, (int fieldId, int rowIndex)>
    {
        public FieldRowSyncSlave(DataStore.IBasicDatastore<Yummy.Agronomy.FieldRow> store, DataStore.IMemoryStore<Yummy.Agronomy.FieldRow, (int fieldId, int rowIndex)> memstore, YummyWebApiClient webApiClient, Yummy.Sync.IBasicSyncQuery<Yummy.Agronomy.FieldRow> query, Yummy.Logging.ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string title) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, title)
        {
        }
    }

    /// <summary>
    /// The last basic slave shares the field slave's int key but syncs its own summary entity
    /// through a separate store and query.
    /// </summary>
    public class FieldSummarySyncSlave : BasicSyncSlave<Yummy.Agronomy.FieldSummary, int>
    {
        public FieldSummarySyncSlave(DataStore.IBasicDatastore<Yummy.Agronomy.FieldSummary> store, DataStore.IMemoryStore<Yummy.Agronomy.FieldSummary, int> memstore, YummyWebApiClient webApiClient, Yummy.Sync.IBasicSyncQuery<Yummy.Agronomy.FieldSummary> query, Yummy.Logging.ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string title) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, title)
        {
        }
    }
}
