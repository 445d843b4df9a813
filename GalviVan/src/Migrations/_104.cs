/*
 * An Entity Framework Core migration for the SQLite client store. Up creates the Records and
 * WeatherRecord tables and three lookup indexes on Records, and Down drops both tables again.
 * BuildTargetModel describes the whole model as it stands once this migration has run, which
 * covers many more entities than the two tables created here. EF Core compares that model against
 * the live context to work out the next migration. The snapshot must therefore match the schema
 * that Up actually produces.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using GalviVan.DataStore;

namespace GalviVan.Migrations
{
    /// <summary>
    /// The DbContext attribute ties this migration to ClientDataStoreContext. The Migration id sets
    /// its place among the context's migrations and is written to the history table once applied.
    /// </summary>
    [DbContext(typeof(ClientDataStoreContext))]
    [Migration("20190130044928_1.0.4")]
    public class _104 : Migration
    {
        /// <summary>
        /// Both tables are created before any index, because each CreateIndex names a table that
        /// must already exist.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Records has an autoincrementing integer key, set through the SQLite annotation.
            // Every other column is nullable, so a row can hold only Data with no guid, id or
            // type.
            migrationBuilder.CreateTable(
                name: "Records",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Data = table.Column<string>(nullable: true),
                    RecordGuid = table.Column<Guid>(nullable: true),
                    RecordId = table.Column<int>(nullable: true),
                    RecordType = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // The key is the single Id column, so SQLite assigns each new row a fresh
                    // value without the caller supplying one.
                    table.PrimaryKey("PK_Records", x => x.Id);
                });

            // WeatherRecord has no surrogate key. Every measurement is a nullable double, so a
            // reading can leave out any value it did not capture.
            migrationBuilder.CreateTable(
                name: "WeatherRecord",
                columns: table => new
                {
                    StationId = table.Column<int>(nullable: false),
                    Timestamp = table.Column<DateTime>(nullable: false),
                    BarometricPressure = table.Column<double>(nullable: true),
                    DewPoint = table.Column<double>(nullable: true),
                    HeatIndex = table.Column<double>(nullable: true),
                    IndoorHumidity = table.Column<double>(nullable: true),
                    IndoorTemperature = table.Column<double>(nullable: true),
                    OutdoorHumidity = table.Column<double>(nullable: true),
                    OutdoorTemperature = table.Column<double>(nullable: true),
                    PeakWind = table.Column<double>(nullable: true),
                    Rain = table.Column<double>(nullable: true),
                    WindAverage = table.Column<double>(nullable: true),
                    WindChill = table.Column<double>(nullable: true),
                    WindDirection = table.Column<double>(nullable: true),
                    WindSpeed = table.Column<double>(nullable: true)
                },
                constraints: table =>
                {
                    // The composite key allows at most one row per station per timestamp.
                    // Inserting a second row for station 3 at the same instant fails with a
                    // constraint violation instead of adding a duplicate.
                    table.PrimaryKey("PK_WeatherRecord", x => new { x.StationId, x.Timestamp });
                });

            // These indexes are not unique. Several rows may share a RecordGuid, RecordId or
            // RecordType, or leave it null, and the indexes only speed up lookups by those
            // columns.
            migrationBuilder.CreateIndex(
                name: "IX_Records_RecordGuid",
                table: "Records",
                column: "RecordGuid");

            migrationBuilder.CreateIndex(
                name: "IX_Records_RecordId",
                table: "Records",
                column: "RecordId");

            migrationBuilder.CreateIndex(
                name: "IX_Records_RecordType",
                table: "Records",
                column: "RecordType");
        }

        /// <summary>
        /// Neither table references the other, so the drop order does not matter. SQLite removes a
        /// table's indexes along with the table, so no DropIndex calls are needed.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Records");

            migrationBuilder.DropTable(
                name: "WeatherRecord");
        }

        /// <summary>
        /// Entities here are named by string rather than by CLR type, so the snapshot stays
        /// readable even if those classes are later renamed or removed. Each block gives the table
        /// name, the columns and the key that EF Core assumes after this migration.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // This annotation records the tooling that produced the snapshot. It has no effect on
            // the schema.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.0-preview3-35497");

            // The key is the pair FieldYear and FieldNumber, and neither is marked as generated,
            // so callers must set both before saving a Field.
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

                    b.HasKey("FieldYear", "FieldNumber");

                    b.ToTable("Field");
                });

            // EmployeeId is generated on add, so a new SqliteEmployee saved with the default id
            // gets a value from the database.
            modelBuilder.Entity("GalviVan.DataStore.SqliteEmployee", b =>
                {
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

            // This entry must mirror the Records table built in Up, including its three indexes.
            // If the two drift apart, the next generated migration would try to alter or recreate
            // the table.
            modelBuilder.Entity("GalviVan.DataStore.SqliteLocalRecord", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Data");

                    b.Property<Guid?>("RecordGuid");

                    b.Property<int?>("RecordId");

                    b.Property<string>("RecordType");

                    b.HasKey("Id");

                    b.HasIndex("RecordGuid");

                    b.HasIndex("RecordId");

                    b.HasIndex("RecordType");

                    b.ToTable("Records");
                });

            // SqliteRecordSync maps to the Sync table. It keeps a RecordType, a SyncTime with
            // offset and a long Version per row under a generated integer key.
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

            // This entry matches the WeatherRecord table from Up. Its composite key has no
            // generated parts, so StationId and Timestamp always come from the caller.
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

                    b.HasKey("StationId", "Timestamp");

                    b.ToTable("WeatherRecord");
                });

            // The Guid key is generated on add. EF Core fills in a new Guid on the client when an
            // entity is added with an empty id.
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

            // Cultivar is keyed by CultivarGuid. The integer CultivarId is an ordinary column with
            // no key or index here.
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

            // Division uses its string DivisionCode as the key.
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

            // The Warning table stores WarningType as a string. No relationship to the WarningType
            // entity is declared in this model.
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

            // PickingWeighIn has a generated Guid key, and its integer Id is a separate plain
            // column. Its trays are linked through the relationship declared near the end of this
            // method.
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

            // The key property is spelled WeignInTrayId and must keep that exact name to match the
            // column. WeighInId is indexed because it is the foreign key set up below. WeighIn is
            // a separate nullable int that belongs to no relationship.
            modelBuilder.Entity("Yummy.Picking.PickingWeighInTray", b =>
                {
                    b.Property<Guid>("WeignInTrayId")
                        .ValueGeneratedOnAdd();

                    b.Property<double>("EmptyWeight");

                    b.Property<int>("Id");

                    b.Property<bool>("IsRubbish");

                    b.Property<int>("Tray");

                    b.Property<int?>("WeighIn");

                    b.Property<Guid>("WeighInId");

                    b.HasKey("WeignInTrayId");

                    b.HasIndex("WeighInId");

                    b.ToTable("PickingWeighInTray");
                });

            // TrayDefinition stores RangeStart and RangeEnd as required ints and MaxWeight as an
            // optional float.
            modelBuilder.Entity("Yummy.Picking.TrayDefinition", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description");

                    b.Property<float>("EmptyWeight");

                    b.Property<bool>("IsRubbish");

                    b.Property<float?>("MaxWeight");

                    b.Property<string>("PayslipDesc");

                    b.Property<int?>("PossibleTheftMinutes");

                    b.Property<int>("RangeEnd");

                    b.Property<int>("RangeStart");

                    b.HasKey("Id");

                    b.ToTable("TrayDefinition");
                });

            // LocalPiecemealRecord maps to the PiecemealRecord table. BatchId is indexed because
            // it is the foreign key to PiecemealNote declared below.
            modelBuilder.Entity("Yummy.Work.LocalPiecemealRecord", b =>
                {
                    b.Property<int>("RecordId")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("BatchId");

                    b.Property<int>("EmployeeId");

                    b.Property<decimal>("LunchTime");

                    b.Property<decimal>("Quantity");

                    b.HasKey("RecordId");

                    b.HasIndex("BatchId");

                    b.ToTable("PiecemealRecord");
                });

            // BatchId is both the key of PiecemealNote and the value that LocalPiecemealRecord
            // rows point to. Its start, end, creation and edit times are all stored with an
            // offset.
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

            // RawTimesheetRecord maps to the TimeSheet table and is keyed by a generated Guid
            // named TimeSheetId.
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

            // TimesheetActivityDto maps to the Activity table. Archived and Order are nullable,
            // while IsPiecemeal is required.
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

            // Relationships are declared in a second pass so that both ends already exist in the
            // model. WithMany() with no argument means PickingWeighIn has no collection
            // navigation. Because WeighInId is a non-nullable Guid, every tray must belong to a
            // weigh-in, and deleting a weigh-in also deletes its trays.
            modelBuilder.Entity("Yummy.Picking.PickingWeighInTray", b =>
                {
                    b.HasOne("Yummy.Picking.PickingWeighIn")
                        .WithMany()
                        .HasForeignKey("WeighInId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // This relationship has the same shape as the tray one. Every piecemeal record needs
            // an existing note with its BatchId, and removing the note cascades to all records in
            // that batch.
            modelBuilder.Entity("Yummy.Work.LocalPiecemealRecord", b =>
                {
                    b.HasOne("Yummy.Work.PiecemealNote")
                        .WithMany()
                        .HasForeignKey("BatchId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
        }
    }
}
