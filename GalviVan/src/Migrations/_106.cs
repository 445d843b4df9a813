/*
 * Adds a PlantingRecord table to the client data store, keyed by a Guid, and removes it again when
 * rolled back. Up creates the table with thirteen columns, and Down drops that same table.
 * BuildTargetModel describes every entity, key, index and relationship the context holds once this
 * migration is applied, and EF Core exposes that description as the migration's target model.
 * Entities are named by strings rather than CLR types, so the description stays fixed even if the
 * classes later change.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using GalviVan.DataStore;

namespace GalviVan.Migrations
{
    /// <summary>
    /// Binds the migration to ClientDataStoreContext, so it is only discovered for that context;
    /// the leading digits of the migration id decide where it falls in the apply order, and the
    /// whole id is what gets recorded as applied.
    /// </summary>
    [DbContext(typeof(ClientDataStoreContext))]
    [Migration("20190315044800_1.0.6")]
    public class _106 : Migration
    {
        /// <summary>
        /// Builds the new table column by column; each nullable flag matches the int versus int?
        /// (and DateTimeOffset versus DateTimeOffset?) choices in the PlantingRecord entry of
        /// BuildTargetModel, and the two must agree or the next model diff will report changes.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Columns such as EmployeeId, CultivarId, RunnerGrowerId and TimesheetId are plain
            // integers with no foreign key, so the database does not check them against any other
            // table. Only the primary key is declared, so there is no secondary index on any
            // column.
            migrationBuilder.CreateTable(
                name: "PlantingRecord",
                columns: table => new
                {
                    Guid = table.Column<Guid>(nullable: false),
                    BoxSequence = table.Column<int>(nullable: true),
                    EmployeeId = table.Column<int>(nullable: false),
                    FieldNumber = table.Column<int>(nullable: false),
                    CultivarId = table.Column<int>(nullable: true),
                    PlantCount = table.Column<int>(nullable: false),
                    RowNumber = table.Column<int>(nullable: true),
                    RunnerGrowerId = table.Column<int>(nullable: true),
                    TimesheetId = table.Column<int>(nullable: true),
                    Creator = table.Column<string>(nullable: true),
                    StationName = table.Column<string>(nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(nullable: false),
                    ModifiedAt = table.Column<DateTimeOffset>(nullable: true)
                },
                constraints: table =>
                {
                    // The Guid column alone is the key, so two rows with the same Guid are
                    // rejected; because the model marks it generated on add, EF Core creates the
                    // Guid on the client when an entity is added with an empty key.
                    table.PrimaryKey("PK_PlantingRecord", x => x.Guid);
                });
        }

        /// <summary>
        /// Reverses Up exactly: only PlantingRecord is removed, and every other table in the model
        /// is left as it is.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table discards all planting rows stored in it; nothing here copies them
            // elsewhere first.
            migrationBuilder.DropTable(
                name: "PlantingRecord");
        }

        /// <summary>
        /// The model below mirrors the full schema after this migration, not just the table Up
        /// creates; it is consulted when generating SQL for this migration and must stay consistent
        /// with Up.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Records which EF Core tooling produced this model description; it has no effect on
            // the database schema.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.1-servicing-10028");

            // Fields are keyed by year and number together.
            modelBuilder.Entity("Yummy.Agronomy.Field", b =>
                {
                    b.Property<int>("FieldYear");

                    b.Property<int>("FieldNumber");

                    b.Property<Guid?>("CultivarId");

                    b.Property<string>("CultivarName");

                    b.Property<Guid?>("GrowerId");

                    b.Property<int?>("Location");

                    b.Property<string>("Name");

                    b.Property<int?>("NumPlants");

                    b.Property<DateTime?>("PlantedAt");

                    // Composite key: field 12 can exist once per FieldYear, so the same field
                    // number in two different years gives two distinct rows, while a repeated
                    // (FieldYear, FieldNumber) pair is rejected.
                    b.HasKey("FieldYear", "FieldNumber");

                    b.ToTable("Field");
                });

            // Employees are stored in the Employee table, with an integer key.
            modelBuilder.Entity("GalviVan.DataStore.SqliteEmployee", b =>
                {
                    // ValueGeneratedOnAdd on an int key means the database assigns EmployeeId when
                    // a row is inserted without one.
                    b.Property<int>("EmployeeId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("ContractorId");

                    b.Property<string>("FirstName");

                    b.Property<bool>("IsActive");

                    b.Property<string>("KnownAs");

                    b.Property<string>("LastName");

                    b.HasKey("EmployeeId");

                    b.ToTable("Employee");
                });

            // Stores generic records as a Data string tagged with RecordType and identified by
            // either RecordGuid or RecordId, both of which may be null.
            modelBuilder.Entity("GalviVan.DataStore.SqliteLocalRecord", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Data");

                    b.Property<Guid?>("RecordGuid");

                    b.Property<int?>("RecordId");

                    b.Property<string>("RecordType");

                    b.HasKey("Id");

                    // Each of the three lookup columns gets its own single-column index, so
                    // queries by Guid, by integer id or by type can each use an index, but a query
                    // on two of them together still only uses one index.
                    b.HasIndex("RecordGuid");

                    b.HasIndex("RecordId");

                    b.HasIndex("RecordType");

                    b.ToTable("Records");
                });

            // Holds, per RecordType, a SyncTime and a long Version; no index or uniqueness is
            // declared on RecordType, so several rows may share one type.
            modelBuilder.Entity("GalviVan.DataStore.SqliteRecordSync", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("RecordType");

                    b.Property<DateTimeOffset>("SyncTime");

                    b.Property<long>("Version");

                    b.HasKey("Id");

                    b.ToTable("Sync");
                });

            // Weather readings, one row per station per timestamp.
            modelBuilder.Entity("GalviVan.DataStore.SqliteWeatherRecord", b =>
                {
                    b.Property<int>("StationId");

                    b.Property<DateTime>("Timestamp");

                    b.Property<double?>("BarometricPressure");

                    b.Property<double?>("DewPoint");

                    b.Property<double?>("HeatIndex");

                    b.Property<double?>("IndoorHumidity");

                    b.Property<double?>("IndoorTemperature");

                    b.Property<double?>("OutdoorHumidity");

                    b.Property<double?>("OutdoorTemperature");

                    b.Property<double?>("PeakWind");

                    b.Property<double?>("Rain");

                    b.Property<double?>("WindAverage");

                    b.Property<double?>("WindChill");

                    b.Property<double?>("WindDirection");

                    b.Property<double?>("WindSpeed");

                    // Key is (StationId, Timestamp): station 3 can store many readings, but a
                    // second reading for station 3 at the identical Timestamp violates the key.
                    // All measurement columns are double? so a reading may omit any value.
                    b.HasKey("StationId", "Timestamp");

                    b.ToTable("WeatherRecord");
                });

            // Vehicles are keyed by a generated Guid Id, while Id2 is a separate non-key integer.
            modelBuilder.Entity("Yummy.Equipment.Vehicle", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description");

                    b.Property<int>("Id2");

                    b.Property<bool>("IsDelivery");

                    b.HasKey("Id");

                    b.ToTable("Vehicle");
                });

            // Cultivars carry both a generated Guid key (CultivarGuid) and a non-key integer
            // CultivarId; only the Guid is unique here.
            modelBuilder.Entity("Yummy.List.Cultivar", b =>
                {
                    b.Property<Guid>("CultivarGuid")
                        .ValueGeneratedOnAdd();

                    b.Property<bool?>("Archived");

                    b.Property<int>("CultivarId");

                    b.Property<string>("Description");

                    b.Property<string>("DivisionCode");

                    b.Property<string>("FreshProduceCode");

                    b.Property<string>("Notes");

                    b.HasKey("CultivarGuid");

                    b.ToTable("Cultivar");
                });

            // Division is keyed by its string DivisionCode.
            modelBuilder.Entity("Yummy.List.Division", b =>
                {
                    b.Property<string>("DivisionCode")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("Archived");

                    b.Property<bool>("IsDefault");

                    b.Property<string>("Name");

                    b.HasKey("DivisionCode");

                    b.ToTable("Division");
                });

            modelBuilder.Entity("Yummy.List.WarningType", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description");

                    b.HasKey("Id");

                    b.ToTable("WarningType");
                });

            // Warnings keyed by Guid; IssuedBy, IssuedFor and Tray are nullable integers with no
            // relationship declared.
            modelBuilder.Entity("Yummy.Performance.Warning", b =>
                {
                    b.Property<Guid>("WarningId")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime?>("AcceptedAt");

                    b.Property<bool>("IsPackerWarning");

                    b.Property<DateTime>("IssuedAt");

                    b.Property<int?>("IssuedBy");

                    b.Property<int?>("IssuedFor");

                    b.Property<string>("StationName");

                    b.Property<int?>("Tray");

                    b.Property<string>("WarningType");

                    b.HasKey("WarningId");

                    b.ToTable("Warning");
                });

            // A weigh-in, keyed by the Guid WeighInId; the integer Id is a separate non-key
            // column. Trays point back to it through the relationship configured near the end of
            // this method.
            modelBuilder.Entity("Yummy.Picking.PickingWeighIn", b =>
                {
                    b.Property<Guid>("WeighInId")
                        .ValueGeneratedOnAdd();

                    b.Property<int?>("Cage");

                    b.Property<int>("EmployeeId");

                    b.Property<int>("FieldNumber");

                    b.Property<float>("GrossWeight");

                    b.Property<int>("Id");

                    b.Property<int?>("PayslipId");

                    b.Property<string>("StationName");

                    b.Property<DateTime>("WeighedAt");

                    b.HasKey("WeighInId");

                    b.ToTable("PickingWeighIn");
                });

            // One tray within a weigh-in, keyed by WeignInTrayId as named.
            modelBuilder.Entity("Yummy.Picking.PickingWeighInTray", b =>
                {
                    b.Property<Guid>("WeignInTrayId")
                        .ValueGeneratedOnAdd();

                    b.Property<double>("EmptyWeight");

                    b.Property<int>("Id");

                    b.Property<bool>("IsRubbish");

                    b.Property<int>("Tray");

                    // WeighIn (int?) and WeighInId (Guid) are distinct columns; only WeighInId
                    // takes part in the relationship configured at the end of this method.
                    b.Property<int?>("WeighIn");

                    b.Property<Guid>("WeighInId");

                    b.HasKey("WeignInTrayId");

                    // Indexes the foreign key so loading or cascading the trays of one weigh-in
                    // does not scan the whole table.
                    b.HasIndex("WeighInId");

                    b.ToTable("PickingWeighInTray");
                });

            // Tray definitions describe number ranges through RangeStart and RangeEnd, with
            // weights and flags per range; no check ties the two ends together.
            modelBuilder.Entity("Yummy.Picking.TrayDefinition", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description");

                    b.Property<float>("EmptyWeight");

                    b.Property<decimal?>("FruitWeight");

                    b.Property<bool>("IsRubbish");

                    b.Property<float?>("MaxWeight");

                    b.Property<string>("PayslipDesc");

                    b.Property<int?>("PossibleTheftMinutes");

                    b.Property<int>("RangeEnd");

                    b.Property<int>("RangeStart");

                    b.Property<int?>("TrayType");

                    b.HasKey("Id");

                    b.ToTable("TrayDefinition");
                });

            // Individual piecemeal entries, each belonging to a PiecemealNote through BatchId.
            modelBuilder.Entity("Yummy.Work.LocalPiecemealRecord", b =>
                {
                    b.Property<int>("RecordId")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("BatchId");

                    b.Property<int>("EmployeeId");

                    b.Property<decimal>("LunchTime");

                    b.Property<decimal>("Quantity");

                    b.HasKey("RecordId");

                    // Index on the foreign key used by the cascade relationship to PiecemealNote.
                    b.HasIndex("BatchId");

                    b.ToTable("PiecemealRecord");
                });

            // The batch header for piecemeal entries; its BatchId key is what
            // LocalPiecemealRecord.BatchId refers to.
            modelBuilder.Entity("Yummy.Work.PiecemealNote", b =>
                {
                    b.Property<Guid>("BatchId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("ActivityId");

                    b.Property<DateTimeOffset>("CreatedAt");

                    b.Property<string>("Description");

                    b.Property<DateTimeOffset>("EndTime");

                    b.Property<bool>("IsFinalised");

                    b.Property<DateTimeOffset>("LastEdited");

                    b.Property<decimal>("LunchTime");

                    b.Property<decimal>("Rate");

                    b.Property<DateTimeOffset>("StartTime");

                    b.Property<string>("Unit");

                    b.Property<DateTime>("WorkDate");

                    b.HasKey("BatchId");

                    b.ToTable("PiecemealNote");
                });

            // Must match the columns created in Up one for one; properties are listed
            // alphabetically after the key, which is why the order differs from the CreateTable
            // call.
            modelBuilder.Entity("Yummy.Work.Planting.PlantingRecord", b =>
                {
                    // Generated on add, so the Guid key is filled in by EF Core when a new
                    // PlantingRecord is added without one.
                    b.Property<Guid>("Guid")
                        .ValueGeneratedOnAdd();

                    b.Property<int?>("BoxSequence");

                    b.Property<DateTimeOffset>("CreatedAt");

                    b.Property<string>("Creator");

                    b.Property<int?>("CultivarId");

                    b.Property<int>("EmployeeId");

                    b.Property<int>("FieldNumber");

                    b.Property<DateTimeOffset?>("ModifiedAt");

                    b.Property<int>("PlantCount");

                    b.Property<int?>("RowNumber");

                    b.Property<int?>("RunnerGrowerId");

                    b.Property<string>("StationName");

                    b.Property<int?>("TimesheetId");

                    b.HasKey("Guid");

                    b.ToTable("PlantingRecord");
                });

            // Timesheet entries keyed by the Guid TimeSheetId and stored in the TimeSheet table.
            modelBuilder.Entity("Yummy.Work.RawTimesheetRecord", b =>
                {
                    b.Property<Guid>("TimeSheetId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("ActivityId");

                    b.Property<int>("EmployeeId");

                    b.Property<bool>("IsPiecemeal");

                    b.Property<double?>("LunchTime");

                    b.Property<int?>("SequenceId");

                    b.Property<string>("StationName");

                    b.Property<DateTime>("Timestamp");

                    b.HasKey("TimeSheetId");

                    b.ToTable("TimeSheet");
                });

            // Activities stored in the Activity table, keyed by an integer generated on insert;
            // Order is nullable, so some activities may have no ordering value.
            modelBuilder.Entity("Yummy.Work.TimesheetActivityDto", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool?>("Archived");

                    b.Property<string>("Category");

                    b.Property<string>("Description");

                    b.Property<string>("DivisionCode");

                    b.Property<string>("GLCode");

                    b.Property<bool>("IsPiecemeal");

                    b.Property<int?>("Order");

                    b.Property<string>("SystemCode");

                    b.HasKey("Id");

                    b.ToTable("Activity");
                });

            // Relationships are configured after every entity is declared, so both ends already
            // exist when they are linked by name.
            modelBuilder.Entity("Yummy.Picking.PickingWeighInTray", b =>
                {
                    // Each tray belongs to one PickingWeighIn through the required Guid WeighInId;
                    // deleting a weigh-in deletes all of its trays.
                    b.HasOne("Yummy.Picking.PickingWeighIn")
                        .WithMany()
                        .HasForeignKey("WeighInId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Reopens LocalPiecemealRecord to add its relationship after PiecemealNote has been
            // declared.
            modelBuilder.Entity("Yummy.Work.LocalPiecemealRecord", b =>
                {
                    // Each piecemeal record belongs to one PiecemealNote through BatchId; deleting
                    // a note also deletes every record in that batch.
                    b.HasOne("Yummy.Work.PiecemealNote")
                        .WithMany()
                        .HasForeignKey("BatchId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
