/*
 * Maps the client's entity types onto tables of one SQLite file, with keys, composite keys,
 * indexes and ignored members set in OnModelCreating, then two model-wide passes: DateTimeOffset
 * values stored as binary longs except on two types, and non-key string columns made nullable.
 * DatabaseExists, IsCreatedWithMigrations and WipeTheDatabase let a caller see whether the file
 * exists, whether EF Core migrations made it, and delete it so Migrate can build it again.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using GalviVan.Work;
using Yummy.Agronomy;
using Yummy.Employees;
using Yummy.Equipment;
using Yummy.List;
using Yummy.Packing;
using Yummy.Packing.PunnetIssue;
using Yummy.Packing.Waste;
using Yummy.Performance;
using Yummy.Picking;
using Yummy.Work;

namespace GalviVan.DataStore
{
    /// <summary>
    /// The client's local SQLite database of synced and locally made records. Each datastore opens
    /// its own short-lived context on the same file.
    /// </summary>
    public class ClientDataStoreContext : DbContext
    {
        /// <summary>
        /// Path of the SQLite file, used both as the connection's Filename and by the File calls
        /// below.
        /// </summary>
        private readonly string fullPath;

        public ClientDataStoreContext(string fullPath)
        {
            this.fullPath = fullPath;
        }

        /// <summary>
        /// Several mapped types, such as Block, Location and TeamPick, have no DbSet here; the
        /// properties PiecemealNote and Record get their tables from ToTable below.
        /// </summary>
        public DbSet<SqliteLocalRecord> Records { get; set; }
        public DbSet<SqliteRecordSync> Syncs { get; set; }
        public DbSet<SqliteEmployee> Employee { get; set; }
        public DbSet<Field> Field { get; set; }
        public DbSet<FieldSummary> FieldSummary { get; set; }
        public DbSet<FieldRow> FieldRow { get; set; }
        public DbSet<BlockCell> BlockCell { get; set; }
        public DbSet<Cultivar> Cultivar { get; set; }
        public DbSet<Division> Division { get; set; }
        public DbSet<ContractGrower> ContractGrower { get; set; }
        public DbSet<FruitGrade> FruitGrade { get; set; }
        public DbSet<FruitSize> FruitSize { get; set; }
        public DbSet<PunnetType> PunnetType { get; set; }
        public DbSet<TagNumber> TagNumber { get; set; }
        public DbSet<TeamMember> TeamMember { get; set; }
        public DbSet<EmployeeHourlyPayRate> EmployeeHourlyPayRate { get; set; }
        public DbSet<SqliteClientUnitPayRate> ClientUnitPayRate { get; set; }
        public DbSet<PieceworkLocalBatch> PiecemealNote { get; set; }
        public DbSet<LocalPieceworkRecord> Record { get; set; }
        public DbSet<PieceworkRow> PieceworkRow { get; set; }

        /// <summary>
        /// Microsoft.Data.Sqlite takes Filename as its data source keyword and, in its default
        /// mode, creates a missing file when the connection opens.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.UseSqlite("Filename=" + fullPath);

        protected override void OnModelCreating(ModelBuilder builder)
        {
            // Three single-column indexes; no key is set for Records here.
            var records = builder.Entity<SqliteLocalRecord>().ToTable("Records");
            records.HasIndex(a => a.RecordGuid);
            records.HasIndex(a => a.RecordId);
            records.HasIndex(a => a.RecordType);
            builder.Entity<SqliteRecordSync>().ToTable("Sync");
            var employee = builder.Entity<SqliteEmployee>().ToTable("Employee");
            employee.HasKey(a => a.EmployeeId);
            employee.HasIndex(a => a.EmployeeId);
            employee.HasIndex(a => a.IsActive);
            // SqliteWeatherRecord has no DbSet; a reading is unique per station and timestamp.
            builder.Entity<SqliteWeatherRecord>().ToTable("WeatherRecord").HasKey(a => new { a.StationId, a.Timestamp });
            // A unit pay rate is unique per location, division, unit, activity and session title
            // together.
            builder.Entity<SqliteClientUnitPayRate>().ToTable("ClientUnitPayRate")
                .HasKey(a => new { a.LocationId, a.DivisionCode, a.UnitName, a.ActivityId, a.SessionTitle });

            builder.Entity<Field>().ToTable("Field").HasKey(a => new { a.FieldYear, a.FieldNumber });
            builder.Entity<FieldSummary>().ToTable("FieldSummary").HasKey(a => new { a.FieldYear, a.FieldNumber });
            // Ignored members get no column, so their values are neither saved nor loaded with the
            // row.
            builder.Entity<FieldSummary>().Ignore(a => a.CultivarName);
            builder.Entity<FieldRow>().ToTable("FieldRow").HasKey(a => new { a.FieldNumber, a.RowNumber });
            builder.Entity<Block>().ToTable("Block").HasKey(a => a.BlockId);
            // Rows and Cells are ignored, so EF makes no relationships from them and a block is
            // loaded without its rows.
            builder.Entity<Block>().Ignore(a => a.CultivarName).Ignore(a => a.Rows);
            builder.Entity<BlockRow>().ToTable("BlockRow").HasKey(a => a.RowId);
            builder.Entity<BlockRow>().Ignore(a => a.CultivarName).Ignore(a => a.Cells);
            builder.Entity<BlockCell>().ToTable("BlockCell").HasKey(a => a.CellId);
            builder.Entity<BlockCell>().Ignore(a => a.CultivarName);

            builder.Entity<Cultivar>().ToTable("Cultivar").HasKey(a => a.CultivarGuid);
            builder.Entity<Division>().ToTable("Division").HasKey(a => a.DivisionCode);
            builder.Entity<ContractGrower>().ToTable("ContractGrower").HasKey(a => a.Id);
            builder.Entity<FruitGrade>().ToTable("FruitGrade").HasKey(a => a.Id);
            builder.Entity<FruitSize>().ToTable("FruitSize").HasKey(a => a.Id);
            builder.Entity<Location>().ToTable("Location").HasKey(a => a.Id);
            builder.Entity<PunnetType>().ToTable("PunnetType").HasKey(a => a.PunnetTypeId);
            builder.Entity<WarningType>().ToTable("WarningType").HasKey(a => a.Id);
            builder.Entity<Vehicle>().ToTable("Vehicle").HasKey(a => a.Id);
            builder.Entity<TrayDefinition>().ToTable("TrayDefinition").HasKey(a => a.Id);
            builder.Entity<TimesheetActivityDto>().ToTable("Activity").HasKey(a => a.Id);
            builder.Entity<TagNumber>().ToTable("TagNumber").HasKey(a => a.Id);
            builder.Entity<EmployeeHourlyPayRate>().ToTable("EmployeeHourlyPayRate").HasKey(a => a.EmployeeId);

            builder.Entity<Warning>().ToTable("Warning").HasKey(a => a.WarningId);
            // Timesheet records live in the TimeSheet table, indexed on Timestamp.
            builder.Entity<RawTimesheetRecord>().ToTable("TimeSheet").HasKey(a => a.TimeSheetId);
            builder.Entity<RawTimesheetRecord>().HasIndex(a => a.Timestamp);
            builder.Entity<BatchNumber>().ToTable("BatchNumber").HasKey(a => a.BatchNumberGuid);
            builder.Entity<PackedTray>().ToTable("PackedTray").HasKey(a => a.PackingTrayId);
            builder.Entity<PackingPunnet>().ToTable("PackingPunnet").HasKey(a => a.PackingPunnetsId);
            builder.Entity<PackWaste>().ToTable("PackWaste").HasKey(a => a.PackWasteGuid);
            // One team membership per date, location and employee.
            builder.Entity<TeamMember>().ToTable("TeamMember").HasKey(a => new { a.Date, a.LocationId, a.EmployeeId });
            var teamPick = builder.Entity<TeamPick>().ToTable("TeamPick");
            teamPick.HasKey(a => a.TeamPickGuid);
            teamPick.HasIndex(a => a.PickedAt);
            teamPick.HasIndex(a => a.StationName);
            teamPick.HasIndex(a => a.TeamId);
            var tagHistory = builder.Entity<WorkerTagLocalHistory>().ToTable("WorkerTagHistory");
            tagHistory.HasKey(a => a.LocalId);
            tagHistory.HasIndex(a => a.EmployeeId);
            tagHistory.HasIndex(a => a.TimeAssigned);
            builder.Entity<PickSequence>().ToTable("PickSequence").HasKey(a => a.PickSequenceGuid);
            builder.Entity<PickTray>().ToTable("PickTray").HasKey(a => a.PickTrayGuid);
            builder.Entity<PickRecord>().ToTable("PickRecord").HasKey(a => a.PickRecordGuid);
            builder.Entity<PickRecord>().HasIndex(a => a.PickedAt);

            // Records and Rows are ignored, so a batch and its records are linked only through
            // BatchId.
            builder.Entity<PieceworkLocalBatch>().ToTable("PiecemealNote").HasKey(a => a.BatchId);
            builder.Entity<PieceworkLocalBatch>().Ignore(a => a.Records);
            builder.Entity<LocalPieceworkRecord>().ToTable("PiecemealRecord").HasKey(a => a.RecordId);
            builder.Entity<LocalPieceworkRecord>().Ignore(a => a.Rows);
            // Deleting a batch also deletes its records, by the cascade on BatchId.
            builder.Entity<LocalPieceworkRecord>().HasOne<PieceworkLocalBatch>().WithMany()
                .HasForeignKey(a => a.BatchId).OnDelete(DeleteBehavior.Cascade);
            // Rows are keyed by record id, field number and row number, with no foreign key set
            // here.
            builder.Entity<PieceworkRow>().ToTable("PieceworkRow").HasKey(a => new { a.PieceworkRecordId, a.FieldNumber, a.RowNumber });

            // DateTimeOffset columns are kept as binary longs, so they sort and compare in SQLite;
            // the sync times and piecework notes were made as text and stay so.
            foreach (var entityType in builder.Model.GetEntityTypes())
            {
                if (entityType.ClrType == typeof(SqliteRecordSync) || entityType.ClrType == typeof(PieceworkLocalBatch)) { continue; }

                // DateTimeOffsetToBinaryConverter packs the value and its offset into one long.
                foreach (var property in entityType.GetProperties())
                {
                    // Only DateTimeOffset itself matches; a DateTimeOffset? property has ClrType
                    // Nullable<DateTimeOffset> and keeps the default mapping.
                    if (property.ClrType == typeof(DateTimeOffset))
                        property.SetValueConverter(new DateTimeOffsetToBinaryConverter());
                }
            }

            // Text columns take nulls unless they are keys, as they always have in this database.
            foreach (var property in builder.Model.GetEntityTypes().SelectMany(a => a.GetProperties()))
            {
                // This pass runs last, so it overrides any required setting that conventions or
                // attributes gave a non-key string.
                if (property.ClrType == typeof(string) && !property.IsKey())
                    property.IsNullable = true;
            }
        }

        /// <summary>
        /// Checks the file only; the database is neither opened nor read.
        /// </summary>
        public bool DatabaseExists() => File.Exists(fullPath);

        /// <summary>
        /// True when the database keeps the migrations history table, i.e. it was made by Migrate.
        /// </summary>
        public async Task<bool> IsCreatedWithMigrations()
        {
            // Opens the context's connection for this one query and closes it in finally, even
            // when the query fails.
            var connection = Database.GetDbConnection();
            await connection.OpenAsync();
            try
            {
                using var command = connection.CreateCommand();
                // sqlite_master lists the schema; __EFMigrationsHistory is made by EF Core's
                // Migrate, and a database made by EnsureCreated lacks it.
                command.CommandText = "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = '__EFMigrationsHistory'";
                // count(*) comes back as a long: 0 when the table is absent, 1 when it exists.
                return Convert.ToInt64(await command.ExecuteScalarAsync()) > 0;
            }
            finally
            {
                await connection.CloseAsync();
            }
        }

        /// <summary>
        /// Deletes the database file, so the next Migrate builds it from nothing.
        /// </summary>
        public void WipeTheDatabase()
        {
            // An open or pooled connection can keep the file in use and make File.Delete fail;
            // ClearAllPools empties the pools of every SQLite database in the process, not only
            // this one.
            Database.CloseConnection();
            SqliteConnection.ClearAllPools();
            // File.Delete does not throw when the file is already gone.
            File.Delete(fullPath);
        }
    }
}
