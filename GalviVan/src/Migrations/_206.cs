/*
 * Moves the SQLite PickBox table between a schema where SequenceNumber is required and one where
 * it may be null, keeping every row. Up and Down follow the same sequence: drop the two PickBox
 * indexes, rename the table aside, create a fresh PickBox with the wanted column rules, copy the
 * rows across with raw SQL, drop the renamed copy and create the indexes again. Both directions
 * use the temporary table name PickBox_206, which must be free when either starts and is gone when
 * either ends. BuildTargetModel describes, by string type names, each entity and table the context
 * maps once Up has run.
 */
namespace GalviVan.Migrations
{
    using System;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Migrations;
    using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
    
    [DbContext(typeof(global::GalviVan.DataStore.ClientDataStoreContext))]
    [Migration("20191218025742_2.0.6")]
    public partial class _206 : Migration
    {
        /// <summary>
        /// Makes SequenceNumber optional by rebuilding the table. The other thirteen columns keep
        /// the same type and nullability as in the table Down builds, so only that column's rule
        /// changes. The operations are queued on migrationBuilder in call order, and the steps
        /// depend on that order: the rename must come before CreateTable, which reuses the name,
        /// and the copy must come before DropTable.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQLite's ALTER TABLE cannot change a column's nullability, so PickBox is renamed,
            // created again and refilled from the renamed copy, which is then dropped. Its indexes
            // are dropped first so the rebuild runs against a table with no indexes attached.
            migrationBuilder.DropIndex(
                name: "IX_PickBox_PickBoxId",
                table: "PickBox");

            // Both indexes must exist when Up starts. The DROP INDEX that is generated has no
            // existence check, so a missing index raises an error and stops the migration before
            // the table is renamed.
            migrationBuilder.DropIndex(
                name: "IX_PickBox_PickedAt",
                table: "PickBox");

            // The rename keeps every row under the name PickBox_206 while PickBox is recreated. It
            // fails if a table with that name already exists, so the temporary name must be free
            // before the migration runs.
            migrationBuilder.RenameTable(
                name: "PickBox",
                newName: "PickBox_206");

            // The new table has the same fourteen columns as the old one, with SequenceNumber now
            // allowing null. Columns declared nullable: false get NOT NULL, so the copy below
            // succeeds only while the renamed table holds no null in any of those columns. For
            // example, a row with a null TrayNumber would make the insert fail.
            migrationBuilder.CreateTable(
                name: "PickBox",
                columns: table => new
                {
                    PickBoxGuid = table.Column<Guid>(nullable: false),
                    PickBoxId = table.Column<int>(nullable: true),
                    EmployeeId = table.Column<int>(nullable: false),
                    SequenceNumber = table.Column<int>(nullable: true),
                    PickedAt = table.Column<long>(nullable: false),
                    FieldNumber = table.Column<int>(nullable: false),
                    FillFactorDenominator = table.Column<byte>(nullable: false),
                    FillFactorNumerator = table.Column<byte>(nullable: false),
                    EmptyWeight = table.Column<float>(nullable: false),
                    NetWeight = table.Column<float>(nullable: false),
                    TrayNumber = table.Column<int>(nullable: false),
                    StationName = table.Column<string>(nullable: true),
                    PayslipId = table.Column<int>(nullable: true),
                    BatchUnitNumber = table.Column<int>(nullable: true)
                },
                constraints: table =>
                {
                    // PickBoxGuid is the only key column, so the copy needs every row of
                    // PickBox_206 to carry a distinct guid. A repeated guid would break PK_PickBox
                    // and abort the insert.
                    table.PrimaryKey("PK_PickBox", x => x.PickBoxGuid);
                });

            // INSERT ... SELECT pairs columns by position, not by name, so both lists must keep
            // the same order. The fourth selected column lands in SequenceNumber, and moving a
            // name in one list but not the other would put values in the wrong column. No
            // conversion is needed because the only changed column goes from required to optional,
            // so every existing SequenceNumber value, including any 0, is copied unchanged.
            migrationBuilder.Sql(
                "INSERT INTO \"PickBox\" (\"PickBoxGuid\", \"PickBoxId\", \"EmployeeId\", \"SequenceNumber\", \"PickedAt\", \"FieldNumber\", \"FillFactorDenominator\", \"FillFactorNumerator\", \"EmptyWeight\", \"NetWeight\", \"TrayNumber\", \"StationName\", \"PayslipId\", \"BatchUnitNumber\") " +
                "SELECT \"PickBoxGuid\", \"PickBoxId\", \"EmployeeId\", \"SequenceNumber\", \"PickedAt\", \"FieldNumber\", \"FillFactorDenominator\", \"FillFactorNumerator\", \"EmptyWeight\", \"NetWeight\", \"TrayNumber\", \"StationName\", \"PayslipId\", \"BatchUnitNumber\" FROM \"PickBox_206\";");

            // Runs only after the copy, because dropping the renamed table first would lose every
            // PickBox row. Once it is gone, the name PickBox_206 is free for the next rebuild,
            // such as Down.
            migrationBuilder.DropTable(
                name: "PickBox_206");

            // Recreates the PickBoxId index under its old name, matching the HasIndex entries for
            // PickBox in BuildTargetModel. It is built without unique, so several rows may share a
            // PickBoxId or leave it null.
            migrationBuilder.CreateIndex(
                name: "IX_PickBox_PickBoxId",
                table: "PickBox",
                column: "PickBoxId");

            // Recreates the plain, non-unique index on the long PickedAt column. It is built over
            // all the rows already copied in.
            migrationBuilder.CreateIndex(
                name: "IX_PickBox_PickedAt",
                table: "PickBox",
                column: "PickedAt");
        }

        /// <summary>
        /// Reverses Up with the same rebuild, restoring SequenceNumber as a required column. The
        /// only difference from Up is nullable: false on SequenceNumber, so a null SequenceNumber
        /// is copied back as 0. The indexes are again dropped before the table and recreated after
        /// it.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down runs against the table Up built, so it expects both indexes to exist and
            // SequenceNumber to be nullable. Its steps mirror Up one for one and keep the same
            // order constraints.
            migrationBuilder.DropIndex(
                name: "IX_PickBox_PickBoxId",
                table: "PickBox");

            migrationBuilder.DropIndex(
                name: "IX_PickBox_PickedAt",
                table: "PickBox");

            // Reuses the temporary name PickBox_206. Up drops that table at its end, so the name
            // is free when Down follows a completed Up.
            migrationBuilder.RenameTable(
                name: "PickBox",
                newName: "PickBox_206");

            // Apart from SequenceNumber, these column definitions match the ones in Up exactly. A
            // change to any other column must be made in both methods, or Up and Down will no
            // longer undo each other.
            migrationBuilder.CreateTable(
                name: "PickBox",
                columns: table => new
                {
                    PickBoxGuid = table.Column<Guid>(nullable: false),
                    PickBoxId = table.Column<int>(nullable: true),
                    EmployeeId = table.Column<int>(nullable: false),
                    SequenceNumber = table.Column<int>(nullable: false),
                    PickedAt = table.Column<long>(nullable: false),
                    FieldNumber = table.Column<int>(nullable: false),
                    FillFactorDenominator = table.Column<byte>(nullable: false),
                    FillFactorNumerator = table.Column<byte>(nullable: false),
                    EmptyWeight = table.Column<float>(nullable: false),
                    NetWeight = table.Column<float>(nullable: false),
                    TrayNumber = table.Column<int>(nullable: false),
                    StationName = table.Column<string>(nullable: true),
                    PayslipId = table.Column<int>(nullable: true),
                    BatchUnitNumber = table.Column<int>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PickBox", x => x.PickBoxGuid);
                });

            // IfNull returns the stored value when there is one and 0 otherwise: a row holding 7
            // is copied as 7, and a row holding null is copied as 0. Without it, the first null
            // would break the NOT NULL rule and the whole copy would fail. After Down, a row that
            // held null can no longer be told apart from one that held 0, so running Up again does
            // not bring the nulls back.
            migrationBuilder.Sql(
                "INSERT INTO \"PickBox\" (\"PickBoxGuid\", \"PickBoxId\", \"EmployeeId\", \"SequenceNumber\", \"PickedAt\", \"FieldNumber\", \"FillFactorDenominator\", \"FillFactorNumerator\", \"EmptyWeight\", \"NetWeight\", \"TrayNumber\", \"StationName\", \"PayslipId\", \"BatchUnitNumber\") " +
                "SELECT \"PickBoxGuid\", \"PickBoxId\", \"EmployeeId\", IfNull(\"SequenceNumber\", 0), \"PickedAt\", \"FieldNumber\", \"FillFactorDenominator\", \"FillFactorNumerator\", \"EmptyWeight\", \"NetWeight\", \"TrayNumber\", \"StationName\", \"PayslipId\", \"BatchUnitNumber\" FROM \"PickBox_206\";");

            // Removed only after the copy, so the rows now live only in the rebuilt PickBox.
            migrationBuilder.DropTable(
                name: "PickBox_206");

            // Both indexes come back under the same names Up uses, so Up can run again after Down
            // without a name clash.
            migrationBuilder.CreateIndex(
                name: "IX_PickBox_PickBoxId",
                table: "PickBox",
                column: "PickBoxId");

            migrationBuilder.CreateIndex(
                name: "IX_PickBox_PickedAt",
                table: "PickBox",
                column: "PickedAt");
        }

        /// <summary>
        /// EF Core builds this migration's target model by calling this method rather than by
        /// reading the live entity classes. Each entity is named by a string, so the description
        /// keeps its shape even if the C# types change later. It lists keys, indexes, tables and
        /// three relationships, and nothing here runs against the database.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Records which EF Core build produced this model description. It has no effect on the
            // schema.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.4-servicing-10062");

            // Field here and FieldSummary below both use FieldYear plus FieldNumber as a composite
            // key, so each table holds at most one row per field number per year.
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

            modelBuilder.Entity("Yummy.Agronomy.FieldSummary", b =>
                {
                    b.Property<int>("FieldYear");

                    b.Property<int>("FieldNumber");

                    b.Property<Guid?>("CultivarId");

                    b.Property<int?>("Location");

                    b.Property<string>("Name");

                    b.HasKey("FieldYear", "FieldNumber");

                    b.ToTable("FieldSummary");
                });

            // EmployeeId is both the key and separately indexed. ValueGeneratedOnAdd marks it as a
            // value that is generated when a new row is added.
            modelBuilder.Entity("GalviVan.DataStore.SqliteEmployee", b =>
                {
                    b.Property<int>("EmployeeId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("ContractorId");

                    b.Property<string>("FirstName");

                    b.Property<bool>("IsActive");

                    b.Property<string>("KnownAs");

                    b.Property<string>("LastName");

                    b.Property<int?>("RecruiterId");

                    b.HasKey("EmployeeId");

                    b.HasIndex("EmployeeId");

                    b.HasIndex("IsActive");

                    b.ToTable("Employee");
                });

            // Maps to the Records table: a Data string with an optional RecordGuid and RecordId.
            // Both of these are indexed along with RecordType, so rows can be looked up by any of
            // the three.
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

            // Maps to the Sync table, which holds RecordType, SyncTime and Version with no index
            // beyond the generated Id key.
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

                    // The key pairs StationId with Timestamp, so a second reading for the same
                    // station at the same instant would collide with the first.
                    b.HasKey("StationId", "Timestamp");

                    b.ToTable("WeatherRecord");
                });

            // Keyed by the generated guid LocalId. The int Id is optional and belongs to no key or
            // index, so several rows may lack it; EmployeeId and TimeAssigned are indexed.
            modelBuilder.Entity("GalviVan.Work.WorkerTagLocalHistory", b =>
                {
                    b.Property<Guid>("LocalId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("EmployeeId");

                    b.Property<int?>("Id");

                    b.Property<int>("SequenceNumber");

                    b.Property<int>("Thing");

                    b.Property<long>("TimeAssigned");

                    b.HasKey("LocalId");

                    b.HasIndex("EmployeeId");

                    b.HasIndex("TimeAssigned");

                    b.ToTable("WorkerTagHistory");
                });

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

            modelBuilder.Entity("Yummy.List.ContractGrower", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Abbreviation");

                    b.Property<bool>("IsActive");

                    b.Property<string>("Name");

                    b.Property<string>("OrgCode");

                    b.HasKey("Id");

                    b.ToTable("ContractGrower");
                });

            // Keyed by CultivarGuid, with CultivarId as a separate required int. Archived is a
            // nullable bool here but a required bool on Division below.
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

            modelBuilder.Entity("Yummy.List.FruitGrade", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description");

                    b.Property<string>("FreshGradeCode");

                    b.Property<int>("Order");

                    b.HasKey("Id");

                    b.ToTable("FruitGrade");
                });

            modelBuilder.Entity("Yummy.List.FruitSize", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description");

                    b.Property<string>("FreshSizeCode");

                    b.Property<int>("Order");

                    b.HasKey("Id");

                    b.ToTable("FruitSize");
                });

            modelBuilder.Entity("Yummy.List.Location", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("LocationName");

                    b.HasKey("Id");

                    b.ToTable("Location");
                });

            modelBuilder.Entity("Yummy.List.PunnetType", b =>
                {
                    b.Property<int>("PunnetTypeId")
                        .ValueGeneratedOnAdd();

                    b.Property<bool?>("Archived");

                    b.Property<int>("DefaultTrayCount");

                    b.Property<string>("Description");

                    b.Property<int>("DisplayOrder");

                    b.Property<string>("FreshInnerUnitCode");

                    b.Property<string>("FreshOuterUnitCode");

                    b.Property<bool>("IsSeconds");

                    b.Property<decimal?>("PayPerTray");

                    b.Property<string>("PayslipDesc");

                    b.Property<int>("Weight");

                    b.HasKey("PunnetTypeId");

                    b.ToTable("PunnetType");
                });

            modelBuilder.Entity("Yummy.List.WarningType", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description");

                    b.Property<string>("SystemCode");

                    b.HasKey("Id");

                    b.ToTable("WarningType");
                });

            // Created is a long while StartTime is a DateTime, so the two times are stored in
            // different forms. Id is an optional int beside the guid key.
            modelBuilder.Entity("Yummy.Packing.BatchNumber", b =>
                {
                    b.Property<Guid>("BatchNumberGuid")
                        .ValueGeneratedOnAdd();

                    b.Property<int?>("ContractGrowerId");

                    b.Property<long>("Created");

                    b.Property<Guid?>("CultivarId");

                    b.Property<string>("DisplayCode");

                    b.Property<string>("DivisionCode");

                    b.Property<int?>("Id");

                    b.Property<string>("Notes");

                    b.Property<int>("PackLocationId");

                    b.Property<int?>("SourceLocationId");

                    b.Property<DateTime>("StartTime");

                    b.Property<string>("StationName");

                    b.HasKey("BatchNumberGuid");

                    b.ToTable("BatchNumber");
                });

            // BatchNumberGuid is only a nullable guid column here. No relationship to BatchNumber
            // is declared in this model, so nothing in it links a tray to a batch row.
            modelBuilder.Entity("Yummy.Packing.PackedTray", b =>
                {
                    b.Property<Guid>("PackingTrayId")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid?>("BatchNumberGuid");

                    b.Property<int?>("CentralPalletNumber");

                    b.Property<Guid?>("CultivarId");

                    b.Property<int>("EmployeeId");

                    b.Property<int?>("GradingId");

                    b.Property<DateTime>("PackedAt");

                    b.Property<int?>("PayslipId");

                    b.Property<int>("PunnetTypeId");

                    b.Property<int?>("SequenceId");

                    b.Property<int?>("SequenceNumber");

                    b.Property<string>("StationName");

                    b.HasKey("PackingTrayId");

                    b.ToTable("PackedTray");
                });

            modelBuilder.Entity("Yummy.Packing.PunnetIssue.PackingPunnet", b =>
                {
                    b.Property<Guid>("PackingPunnetsId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("EmployeeId");

                    b.Property<bool>("IsBalance");

                    b.Property<bool>("IsBalanceOpening");

                    b.Property<DateTime>("IssuedAt");

                    b.Property<int?>("PayslipId");

                    b.Property<int>("PunnetTypeId");

                    b.Property<int>("Quantity");

                    b.Property<string>("Receipt");

                    b.Property<int?>("SequenceId");

                    b.Property<string>("StationName");

                    b.HasKey("PackingPunnetsId");

                    b.ToTable("PackingPunnet");
                });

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

                    b.Property<string>("SystemCode");

                    b.Property<int?>("Tray");

                    b.Property<string>("WarningType");

                    b.HasKey("WarningId");

                    b.ToTable("Warning");
                });

            // This PickBox entry must match the table Up creates. SequenceNumber is int? to agree
            // with its nullable column, and the two HasIndex calls match the indexes Up recreates.
            // Changing one without the other leaves the model and the database describing
            // different schemas.
            modelBuilder.Entity("Yummy.Picking.PickBox", b =>
                {
                    b.Property<Guid>("PickBoxGuid")
                        .ValueGeneratedOnAdd();

                    b.Property<int?>("BatchUnitNumber");

                    b.Property<int>("EmployeeId");

                    b.Property<float>("EmptyWeight");

                    b.Property<int>("FieldNumber");

                    b.Property<byte>("FillFactorDenominator");

                    b.Property<byte>("FillFactorNumerator");

                    b.Property<float>("NetWeight");

                    b.Property<int?>("PayslipId");

                    b.Property<int?>("PickBoxId");

                    b.Property<long>("PickedAt");

                    b.Property<int?>("SequenceNumber");

                    b.Property<string>("StationName");

                    b.Property<int>("TrayNumber");

                    b.HasKey("PickBoxGuid");

                    b.HasIndex("PickBoxId");

                    b.HasIndex("PickedAt");

                    b.ToTable("PickBox");
                });

            // PickingWeighIn and PickingWeighInDto below share most columns and the key name
            // WeighInId, but they map to separate tables, PickingWeighIn and WeighIn. Only the
            // first has PayslipId, and only the second indexes WeighedAt.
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

            modelBuilder.Entity("Yummy.Picking.PickingWeighInDto", b =>
                {
                    b.Property<Guid>("WeighInId")
                        .ValueGeneratedOnAdd();

                    b.Property<int?>("Cage");

                    b.Property<int>("EmployeeId");

                    b.Property<int>("FieldNumber");

                    b.Property<float>("GrossWeight");

                    b.Property<int>("Id");

                    b.Property<string>("StationName");

                    b.Property<DateTime>("WeighedAt");

                    b.HasKey("WeighInId");

                    b.HasIndex("WeighedAt");

                    b.ToTable("WeighIn");
                });

            // Carries both an optional int WeighIn and the required guid WeighInId. Only WeighInId
            // is indexed, and it is the foreign key declared near the end of this method.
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

            // Holds only a Tray number and the required WeighInId, which is indexed and links each
            // row to a WeighIn row through the relationship declared further down.
            modelBuilder.Entity("Yummy.Picking.PickingWeighInTrayDto", b =>
                {
                    b.Property<Guid>("WeighInTrayId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("Tray");

                    b.Property<Guid>("WeighInId");

                    b.HasKey("WeighInTrayId");

                    b.HasIndex("WeighInId");

                    b.ToTable("WeighInTray");
                });

            modelBuilder.Entity("Yummy.Picking.TrayDefinition", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description");

                    b.Property<string>("DivisionCode");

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

            // RecordId is a generated int key. BatchId is required and indexed, and it is the
            // foreign key into PiecemealNote declared further down.
            modelBuilder.Entity("Yummy.Work.LocalPiecemealRecord", b =>
                {
                    b.Property<int>("RecordId")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("BatchId");

                    b.Property<int>("EmployeeId");

                    b.Property<DateTime?>("FinishTime");

                    b.Property<float?>("LunchTime");

                    b.Property<decimal>("Quantity");

                    b.Property<DateTime?>("StartTime");

                    b.HasKey("RecordId");

                    b.HasIndex("BatchId");

                    b.ToTable("PiecemealRecord");
                });

            // Keyed by BatchId, the guid that LocalPiecemealRecord rows point at. Its times are
            // DateTimeOffset, except WorkDate, which is a DateTime.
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

            // Maps to the TimeSheet table under a generated guid key, with an index on Timestamp.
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

                    b.HasIndex("Timestamp");

                    b.ToTable("TimeSheet");
                });

            // Maps to the Activity table. Order and Archived are optional here, while IsPiecemeal
            // is required.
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

            // The relationships are declared in separate blocks after all the entities, and EF
            // Core merges each block into the entity of the same name configured above. HasOne and
            // WithMany name no navigation, so the link exists only through the WeighInId column.
            // Cascade means deleting a PickingWeighIn row also deletes every PickingWeighInTray
            // row whose WeighInId equals its key: removing a weigh-in with three trays removes
            // four rows.
            modelBuilder.Entity("Yummy.Picking.PickingWeighInTray", b =>
                {
                    b.HasOne("Yummy.Picking.PickingWeighIn")
                        .WithMany()
                        .HasForeignKey("WeighInId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // The same cascade applies between the WeighIn and WeighInTray tables. The DTO tables
            // and the non-DTO tables are not linked to each other.
            modelBuilder.Entity("Yummy.Picking.PickingWeighInTrayDto", b =>
                {
                    b.HasOne("Yummy.Picking.PickingWeighInDto")
                        .WithMany()
                        .HasForeignKey("WeighInId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Removing a PiecemealNote cascades to every PiecemealRecord row with the same
            // BatchId. Because that BatchId is a required guid, each record in this model refers
            // to a note.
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
