/*
 * Replaces the TimeSheet table in a local database so that it gains a nullable integer LocationId
 * column. BuildTargetModel then describes the whole entity model as it stands once that change is
 * applied. Up and Down mirror each other: each drops TimeSheet outright and creates it again, Up
 * with LocationId and Down without it, so neither carries existing timesheet rows across. EF Core
 * applies Up when migrating forward past this migration's id and Down when rolling back below it.
 * The target model names every entity and table by string, so it does not depend on the current
 * shape of the entity classes.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviVan.Migrations {
    /// <summary>
    /// Binds the migration to ClientDataStoreContext, so only that context's migration runs pick it
    /// up. The id in the Migration attribute, not the file or class name, is what EF Core sorts
    /// migrations by and writes to its history table once the migration is applied.
    /// </summary>
    [DbContext(typeof(GalviVan.DataStore.ClientDataStoreContext))]
    [Migration("20200203042244_2.2.9_locations")]
    public class _229_locations : Migration {
        /// <summary>
        /// Drops the table and creates it again instead of adding a column, so rows present before
        /// the upgrade do not survive and the new TimeSheet table starts empty.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder) {
            // The drop has to come first, because creating a table with the same name fails while
            // the old table still exists.
            migrationBuilder.DropTable(
                name: "TimeSheet");

            // The column list matches the RawTimesheetRecord entry in BuildTargetModel: nine
            // columns, with TimeSheetId as the Guid primary key. LocationId is the one column not
            // in the layout Down restores, and it is a nullable int, so rows can be written
            // without a location.
            migrationBuilder.CreateTable(
                name: "TimeSheet",
                columns: table => new {
                    EmployeeId = table.Column<int>(nullable: false),
                    TimeSheetId = table.Column<System.Guid>(nullable: false),
                    ActivityId = table.Column<int>(nullable: false),
                    Timestamp = table.Column<System.DateTime>(nullable: false),
                    StationName = table.Column<string>(nullable: true),
                    SequenceId = table.Column<int>(nullable: true),
                    LunchTime = table.Column<double>(nullable: true),
                    IsPiecemeal = table.Column<bool>(nullable: false),
                    LocationId = table.Column<int>(nullable: true)
                },
                constraints: table => { table.PrimaryKey("PK_TimeSheet", x => x.TimeSheetId); });
        }

        /// <summary>
        /// Rolls back to the eight-column layout. Because the table is dropped first, rolling back
        /// discards every timesheet row along with its LocationId value, rather than only removing
        /// that column.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder) {
            // As in Up, the existing table has to go before a table with the same name can be
            // created.
            migrationBuilder.DropTable(
                name: "TimeSheet");

            // Same definition as in Up minus LocationId. The nullability of the other columns and
            // the PK_TimeSheet key on TimeSheetId are unchanged, so the two methods differ in that
            // one column alone.
            migrationBuilder.CreateTable(
                name: "TimeSheet",
                columns: table => new {
                    EmployeeId = table.Column<int>(nullable: false),
                    TimeSheetId = table.Column<System.Guid>(nullable: false),
                    ActivityId = table.Column<int>(nullable: false),
                    Timestamp = table.Column<System.DateTime>(nullable: false),
                    StationName = table.Column<string>(nullable: true),
                    SequenceId = table.Column<int>(nullable: true),
                    LunchTime = table.Column<double>(nullable: true),
                    IsPiecemeal = table.Column<bool>(nullable: false)
                },
                constraints: table => { table.PrimaryKey("PK_TimeSheet", x => x.TimeSheetId); });
        }

        /// <summary>
        /// Supplies the model EF Core associates with this migration, describing every entity, key,
        /// index and relationship after Up has run. Each block names its entity by string and its
        /// table through ToTable, so renaming or deleting a CLR class does not change what this
        /// method describes. Properties and keys are configured first, and the three relationships
        /// come in a separate pass at the end. Editing this method changes what EF Core takes the
        /// schema to be, not the database itself, since it issues no table operations.
        /// </summary>
        protected override void BuildTargetModel(
            Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder) {
            // Annotation only: it records the tooling version that produced the model and has no
            // effect on any table or column.
            modelBuilder.HasAnnotation("ProductVersion", "2.2.4-servicing-10062");

            // CultivarId and GrowerId are nullable Guids, and Location and NumPlants are nullable
            // ints, so a field row can be stored with any of them unset.
            modelBuilder.Entity("Yummy.Agronomy.Field",
                             b => {
                                 b.Property<int>("FieldYear");

                                 b.Property<int>("FieldNumber");

                                 b.Property<System.Guid?>("CultivarId");

                                 b.Property<string>("CultivarName");

                                 b.Property<System.Guid?>("GrowerId");

                                 b.Property<int?>("Location");

                                 b.Property<string>("Name");

                                 b.Property<int?>("NumPlants");

                                 b.Property<System.DateTime?>("PlantedAt");

                                 // Composite key. FieldYear 2019 with FieldNumber 5 and FieldYear
                                 // 2020 with FieldNumber 5 are two separate rows, while a second
                                 // row with 2019 and 5 would violate the key.
                                 b.HasKey(
                                     "FieldYear",
                                     "FieldNumber");

                                 b.ToTable("Field");
                             });

            // Uses the same two-part key and the same FieldYear, FieldNumber, CultivarId, Location
            // and Name columns as Field, but is stored in its own FieldSummary table with no
            // relationship to Field declared here.
            modelBuilder.Entity("Yummy.Agronomy.FieldSummary",
                             b => {
                                 b.Property<int>("FieldYear");

                                 b.Property<int>("FieldNumber");

                                 b.Property<System.Guid?>("CultivarId");

                                 b.Property<int?>("Location");

                                 b.Property<string>("Name");

                                 b.HasKey(
                                     "FieldYear",
                                     "FieldNumber");

                                 b.ToTable("FieldSummary");
                             });

            // Maps SqliteEmployee to a table named Employee. RecruiterId is nullable, unlike
            // ContractorId, so an employee row can be stored without a recruiter.
            modelBuilder.Entity("GalviVan.DataStore.SqliteEmployee",
                             b => {
                                 // Generated on add: an insert that leaves EmployeeId at its
                                 // default of 0 gets its key from the database instead of storing
                                 // 0.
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

                                 // IsActive has its own index, so queries filtering on that flag
                                 // can use it instead of scanning the whole table.
                                 b.HasIndex("IsActive");

                                 b.ToTable("Employee");
                             });

            // Stored in a table named Records, holding a string Data payload tagged by RecordType.
            // RecordGuid and RecordId are both nullable, so a row may carry either, both or
            // neither of them.
            modelBuilder.Entity("GalviVan.DataStore.SqliteLocalRecord",
                             b => {
                                 b.Property<int>("Id")
                                  .ValueGeneratedOnAdd();

                                 b.Property<string>("Data");

                                 b.Property<System.Guid?>("RecordGuid");

                                 b.Property<int?>("RecordId");

                                 b.Property<string>("RecordType");

                                 b.HasKey("Id");

                                 // Each of the three lookup columns gets its own single-column
                                 // index; no combined index over them is declared.
                                 b.HasIndex("RecordGuid");

                                 b.HasIndex("RecordId");

                                 b.HasIndex("RecordType");

                                 b.ToTable("Records");
                             });

            // Stored in a table named Sync. SyncTime is a DateTimeOffset, so the offset is kept
            // together with the time. Version is a nullable 64-bit value, so a row may have no
            // version at all.
            modelBuilder.Entity("GalviVan.DataStore.SqliteRecordSync",
                             b => {
                                 b.Property<int>("Id")
                                  .ValueGeneratedOnAdd();

                                 b.Property<string>("RecordType");

                                 b.Property<System.DateTimeOffset>("SyncTime");

                                 b.Property<long?>("Version");

                                 b.HasKey("Id");

                                 b.ToTable("Sync");
                             });

            // Readings are keyed by StationId and Timestamp together, so a station has at most one
            // row per timestamp. For example, station 3 twice at the same instant violates the
            // key, while stations 3 and 4 at that instant are two rows. Every measurement column
            // is a nullable double, so a reading can leave out any of them.
            modelBuilder.Entity("GalviVan.DataStore.SqliteWeatherRecord",
                             b => {
                                 b.Property<int>("StationId");

                                 b.Property<System.DateTime>("Timestamp");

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

                                 b.HasKey(
                                     "StationId",
                                     "Timestamp");

                                 b.ToTable("WeatherRecord");
                             });

            // Keyed by a generated Guid, LocalId, stored in a table named WorkerTagHistory. Id is
            // a separate nullable long, so a row can be stored with no Id at all. TimeAssigned is
            // a long rather than a DateTime, and both it and EmployeeId are indexed.
            modelBuilder.Entity("GalviVan.Work.WorkerTagLocalHistory",
                             b => {
                                 b.Property<System.Guid>("LocalId")
                                  .ValueGeneratedOnAdd();

                                 b.Property<int>("EmployeeId");

                                 b.Property<long?>("Id");

                                 b.Property<int>("SequenceNumber");

                                 b.Property<int>("Thing");

                                 b.Property<long>("TimeAssigned");

                                 b.HasKey("LocalId");

                                 b.HasIndex("EmployeeId");

                                 b.HasIndex("TimeAssigned");

                                 b.ToTable("WorkerTagHistory");
                             });

            // Vehicle has a generated Guid Id as its key, plus a separate required int Id2 column
            // that is not part of any key or index.
            modelBuilder.Entity("Yummy.Equipment.Vehicle",
                             b => {
                                 b.Property<System.Guid>("Id")
                                  .ValueGeneratedOnAdd();

                                 b.Property<string>("Description");

                                 b.Property<int>("Id2");

                                 b.Property<bool>("IsDelivery");

                                 b.HasKey("Id");

                                 b.ToTable("Vehicle");
                             });

            // The int Id is generated on add. Abbreviation, Name and OrgCode are nullable strings
            // with no uniqueness declared, so this model does not reject duplicates.
            modelBuilder.Entity("Yummy.List.ContractGrower",
                             b => {
                                 b.Property<int>("Id")
                                  .ValueGeneratedOnAdd();

                                 b.Property<string>("Abbreviation");

                                 b.Property<bool>("IsActive");

                                 b.Property<string>("Name");

                                 b.Property<string>("OrgCode");

                                 b.HasKey("Id");

                                 b.ToTable("ContractGrower");
                             });

            // Keyed by CultivarGuid, while CultivarId is a plain required int with no index or
            // unique constraint. Archived is a nullable bool, so it can be true, false or unset.
            modelBuilder.Entity("Yummy.List.Cultivar",
                             b => {
                                 b.Property<System.Guid>("CultivarGuid")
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

            // Uses its string DivisionCode as the key and marks it value-generated on add.
            // Cultivar, TrayDefinition, TimesheetActivityDto and BatchNumber also carry a
            // DivisionCode string, but no relationship to Division is declared for any of them.
            modelBuilder.Entity("Yummy.List.Division",
                             b => {
                                 b.Property<string>("DivisionCode")
                                  .ValueGeneratedOnAdd();

                                 b.Property<bool>("Archived");

                                 b.Property<bool>("IsDefault");

                                 b.Property<string>("Name");

                                 b.HasKey("DivisionCode");

                                 b.ToTable("Division");
                             });

            // FruitGrade and FruitSize share a shape: a description, a fresh code and an int
            // Order. FruitGrade's key is an int, while FruitSize's key is a string.
            modelBuilder.Entity("Yummy.List.FruitGrade",
                             b => {
                                 b.Property<int>("Id")
                                  .ValueGeneratedOnAdd();

                                 b.Property<string>("Description");

                                 b.Property<string>("FreshGradeCode");

                                 b.Property<int>("Order");

                                 b.HasKey("Id");

                                 b.ToTable("FruitGrade");
                             });

            modelBuilder.Entity("Yummy.List.FruitSize",
                             b => {
                                 b.Property<string>("Id")
                                  .ValueGeneratedOnAdd();

                                 b.Property<string>("Description");

                                 b.Property<string>("FreshSizeCode");

                                 b.Property<int>("Order");

                                 b.HasKey("Id");

                                 b.ToTable("FruitSize");
                             });

            // Holds only an int Id and a name. The LocationId columns on TimeSheet, TeamMember and
            // TeamPick, and the location ids on BatchNumber, are not tied to this table by any
            // foreign key here.
            modelBuilder.Entity("Yummy.List.Location",
                             b => {
                                 b.Property<int>("Id")
                                  .ValueGeneratedOnAdd();

                                 b.Property<string>("LocationName");

                                 b.HasKey("Id");

                                 b.ToTable("Location");
                             });

            // PayPerTray is a nullable decimal, so a punnet type may have no rate. Weight and
            // DefaultTrayCount are required ints, and Archived is a three-state nullable bool.
            modelBuilder.Entity("Yummy.List.PunnetType",
                             b => {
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

            modelBuilder.Entity("Yummy.List.WarningType",
                             b => {
                                 b.Property<int>("Id")
                                  .ValueGeneratedOnAdd();

                                 b.Property<string>("Description");

                                 b.Property<string>("SystemCode");

                                 b.HasKey("Id");

                                 b.ToTable("WarningType");
                             });

            // Has a generated Guid key plus a nullable int Id, so a row can be stored with no Id
            // set. Created is a long, while StartTime is a DateTime. PackLocationId is required,
            // but SourceLocationId, ContractGrowerId and CultivarId are optional.
            modelBuilder.Entity("Yummy.Packing.BatchNumber",
                             b => {
                                 b.Property<System.Guid>("BatchNumberGuid")
                                  .ValueGeneratedOnAdd();

                                 b.Property<int?>("ContractGrowerId");

                                 b.Property<long>("Created");

                                 b.Property<System.Guid?>("CultivarId");

                                 b.Property<string>("DisplayCode");

                                 b.Property<string>("DivisionCode");

                                 b.Property<int?>("Id");

                                 b.Property<string>("Notes");

                                 b.Property<int>("PackLocationId");

                                 b.Property<int?>("SourceLocationId");

                                 b.Property<System.DateTime>("StartTime");

                                 b.Property<string>("StationName");

                                 b.HasKey("BatchNumberGuid");

                                 b.ToTable("BatchNumber");
                             });

            // Refers to a batch through BatchNumberGuid, but only as a nullable column. No foreign
            // key is declared, so the stored value is not checked against BatchNumber.
            modelBuilder.Entity("Yummy.Packing.PackedTray",
                             b => {
                                 b.Property<System.Guid>("PackingTrayId")
                                  .ValueGeneratedOnAdd();

                                 b.Property<System.Guid?>("BatchNumberGuid");

                                 b.Property<int?>("CentralPalletNumber");

                                 b.Property<System.Guid?>("CultivarId");

                                 b.Property<int>("EmployeeId");

                                 b.Property<int?>("GradingId");

                                 b.Property<System.DateTime>("PackedAt");

                                 b.Property<int?>("PayslipId");

                                 b.Property<int>("PunnetTypeId");

                                 b.Property<int?>("SequenceId");

                                 b.Property<int?>("SequenceNumber");

                                 b.Property<string>("StationName");

                                 b.HasKey("PackingTrayId");

                                 b.ToTable("PackedTray");
                             });

            // Quantity, PunnetTypeId and EmployeeId are required. IsBalance and IsBalanceOpening
            // are two independent required flags, while PayslipId and SequenceId may be unset.
            modelBuilder.Entity(
                "Yummy.Packing.PunnetIssue.PackingPunnet",
                b => {
                    b.Property<System.Guid>("PackingPunnetsId")
                     .ValueGeneratedOnAdd();

                    b.Property<int>("EmployeeId");

                    b.Property<bool>("IsBalance");

                    b.Property<bool>("IsBalanceOpening");

                    b.Property<System.DateTime>("IssuedAt");

                    b.Property<int?>("PayslipId");

                    b.Property<int>("PunnetTypeId");

                    b.Property<int>("Quantity");

                    b.Property<string>("Receipt");

                    b.Property<int?>("SequenceId");

                    b.Property<string>("StationName");

                    b.HasKey("PackingPunnetsId");

                    b.ToTable("PackingPunnet");
                });

            // Stores WarningType and SystemCode as strings rather than as a reference to
            // WarningType's int Id. IssuedBy, IssuedFor and Tray are nullable ints, and AcceptedAt
            // is nullable, so a warning can be stored with no acceptance time.
            modelBuilder.Entity("Yummy.Performance.Warning",
                             b => {
                                 b.Property<System.Guid>("WarningId")
                                  .ValueGeneratedOnAdd();

                                 b.Property<System.DateTime?>("AcceptedAt");

                                 b.Property<bool>("IsPackerWarning");

                                 b.Property<System.DateTime>("IssuedAt");

                                 b.Property<int?>("IssuedBy");

                                 b.Property<int?>("IssuedFor");

                                 b.Property<string>("StationName");

                                 b.Property<string>("SystemCode");

                                 b.Property<int?>("Tray");

                                 b.Property<string>("WarningType");

                                 b.HasKey("WarningId");

                                 b.ToTable("Warning");
                             });

            // PickedAt is a long, not a DateTime, and is indexed along with PickBoxId. The fill
            // factor is stored as two byte columns, each limited to the range 0 to 255.
            modelBuilder.Entity("Yummy.Picking.PickBox",
                             b => {
                                 b.Property<System.Guid>("PickBoxGuid")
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

            // PickingWeighIn and PickingWeighInDto share the same Guid key and measurement columns
            // but map to different tables, PickingWeighIn and WeighIn. Only the former has
            // PayslipId, and only the latter indexes WeighedAt.
            modelBuilder.Entity("Yummy.Picking.PickingWeighIn",
                             b => {
                                 b.Property<System.Guid>("WeighInId")
                                  .ValueGeneratedOnAdd();

                                 b.Property<int?>("Cage");

                                 b.Property<int>("EmployeeId");

                                 b.Property<int>("FieldNumber");

                                 b.Property<float>("GrossWeight");

                                 b.Property<int>("Id");

                                 b.Property<int?>("PayslipId");

                                 b.Property<string>("StationName");

                                 b.Property<System.DateTime>("WeighedAt");

                                 b.HasKey("WeighInId");

                                 b.ToTable("PickingWeighIn");
                             });

            modelBuilder.Entity("Yummy.Picking.PickingWeighInDto",
                             b => {
                                 b.Property<System.Guid>("WeighInId")
                                  .ValueGeneratedOnAdd();

                                 b.Property<int?>("Cage");

                                 b.Property<int>("EmployeeId");

                                 b.Property<int>("FieldNumber");

                                 b.Property<float>("GrossWeight");

                                 b.Property<int>("Id");

                                 b.Property<string>("StationName");

                                 b.Property<System.DateTime>("WeighedAt");

                                 b.HasKey("WeighInId");

                                 b.HasIndex("WeighedAt");

                                 b.ToTable("WeighIn");
                             });

            // The key column is spelled WeignInTrayId, and because it is referred to by string,
            // that spelling has to match the mapped property exactly. WeighInId is a required Guid
            // that the relationship at the end makes a foreign key, while WeighIn is a separate
            // nullable int with no relationship.
            modelBuilder.Entity("Yummy.Picking.PickingWeighInTray",
                             b => {
                                 b.Property<System.Guid>("WeignInTrayId")
                                  .ValueGeneratedOnAdd();

                                 b.Property<double>("EmptyWeight");

                                 b.Property<int>("Id");

                                 b.Property<bool>("IsRubbish");

                                 b.Property<int>("Tray");

                                 b.Property<int?>("WeighIn");

                                 b.Property<System.Guid>("WeighInId");

                                 b.HasKey("WeignInTrayId");

                                 b.HasIndex("WeighInId");

                                 b.ToTable("PickingWeighInTray");
                             });

            // The WeighInTray table keeps only the key, Tray and WeighInId. Its WeighInId points
            // at the WeighIn table through the relationship declared at the end.
            modelBuilder.Entity("Yummy.Picking.PickingWeighInTrayDto",
                             b => {
                                 b.Property<System.Guid>("WeighInTrayId")
                                  .ValueGeneratedOnAdd();

                                 b.Property<int>("Tray");

                                 b.Property<System.Guid>("WeighInId");

                                 b.HasKey("WeighInTrayId");

                                 b.HasIndex("WeighInId");

                                 b.ToTable("WeighInTray");
                             });

            // Has no generated key: every column is a required value supplied on insert, and
            // TeamId is the only column outside the key.
            modelBuilder.Entity("Yummy.Picking.TeamMember",
                             b => {
                                 b.Property<System.DateTime>("Date");

                                 b.Property<int>("LocationId");

                                 b.Property<int>("EmployeeId");

                                 b.Property<int>("TeamId");

                                 // Three-part key, so an employee can have one row per date per
                                 // location. For example, employee 12 on one date at locations 1
                                 // and 2 gives two rows, but a second row for location 1 on that
                                 // date is rejected whatever its TeamId.
                                 b.HasKey(
                                     "Date",
                                     "LocationId",
                                     "EmployeeId");

                                 b.ToTable("TeamMember");
                             });

            // Repeats PickBox's weight, tray and fill-factor columns but carries TeamId and
            // LocationId instead of EmployeeId, PayslipId and PickBoxId. It has indexes on
            // PickedAt, StationName and TeamId, and TeamPickId is nullable.
            modelBuilder.Entity("Yummy.Picking.TeamPick",
                             b => {
                                 b.Property<System.Guid>("TeamPickGuid")
                                  .ValueGeneratedOnAdd();

                                 b.Property<int?>("BatchUnitNumber");

                                 b.Property<float>("EmptyWeight");

                                 b.Property<int>("FieldNumber");

                                 b.Property<byte>("FillFactorDenominator");

                                 b.Property<byte>("FillFactorNumerator");

                                 b.Property<int>("LocationId");

                                 b.Property<float>("NetWeight");

                                 b.Property<long>("PickedAt");

                                 b.Property<int?>("SequenceNumber");

                                 b.Property<string>("StationName");

                                 b.Property<int>("TeamId");

                                 b.Property<int?>("TeamPickId");

                                 b.Property<int>("TrayNumber");

                                 b.HasKey("TeamPickGuid");

                                 b.HasIndex("PickedAt");

                                 b.HasIndex("StationName");

                                 b.HasIndex("TeamId");

                                 b.ToTable("TeamPick");
                             });

            // EmptyWeight is required, while MaxWeight, FruitWeight, PossibleTheftMinutes and
            // TrayType are nullable. FruitWeight is a decimal, while the other weights are floats.
            modelBuilder.Entity("Yummy.Picking.TrayDefinition",
                             b => {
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

            // Stored in the PiecemealRecord table. BatchId is a required, indexed Guid that the
            // last relationship below turns into a foreign key to PiecemealNote. LunchTime here is
            // a nullable float, while on PiecemealNote it is a required decimal.
            modelBuilder.Entity("Yummy.Work.LocalPiecemealRecord",
                             b => {
                                 b.Property<int>("RecordId")
                                  .ValueGeneratedOnAdd();

                                 b.Property<System.Guid>("BatchId");

                                 b.Property<int>("EmployeeId");

                                 b.Property<System.DateTime?>("FinishTime");

                                 b.Property<float?>("LunchTime");

                                 b.Property<decimal>("Quantity");

                                 b.Property<System.DateTime?>("StartTime");

                                 b.HasKey("RecordId");

                                 b.HasIndex("BatchId");

                                 b.ToTable("PiecemealRecord");
                             });

            // Its key, BatchId, is the value LocalPiecemealRecord rows point to. All of its times
            // are DateTimeOffset values except WorkDate, which is a plain DateTime.
            modelBuilder.Entity("Yummy.Work.PiecemealNote",
                             b => {
                                 b.Property<System.Guid>("BatchId")
                                  .ValueGeneratedOnAdd();

                                 b.Property<int>("ActivityId");

                                 b.Property<System.DateTimeOffset>("CreatedAt");

                                 b.Property<string>("Description");

                                 b.Property<System.DateTimeOffset>("EndTime");

                                 b.Property<bool>("IsFinalised");

                                 b.Property<System.DateTimeOffset>("LastEdited");

                                 b.Property<decimal>("LunchTime");

                                 b.Property<decimal>("Rate");

                                 b.Property<System.DateTimeOffset>("StartTime");

                                 b.Property<string>("Unit");

                                 b.Property<System.DateTime>("WorkDate");

                                 b.HasKey("BatchId");

                                 b.ToTable("PiecemealNote");
                             });

            // The entity behind the TimeSheet table that Up recreates. Its properties match the
            // columns created there, including LocationId as the nullable int added by this
            // migration.
            modelBuilder.Entity("Yummy.Work.RawTimesheetRecord",
                             b => {
                                 b.Property<System.Guid>("TimeSheetId")
                                  .ValueGeneratedOnAdd();

                                 b.Property<int>("ActivityId");

                                 // The model declares EmployeeId as a required int, as does the
                                 // table created in Up.
                                 b.Property<int>("EmployeeId");

                                 b.Property<bool>("IsPiecemeal");

                                 b.Property<int?>("LocationId");

                                 b.Property<double?>("LunchTime");

                                 b.Property<int?>("SequenceId");

                                 b.Property<string>("StationName");

                                 b.Property<System.DateTime>("Timestamp");

                                 b.HasKey("TimeSheetId");

                                 b.HasIndex("Timestamp");

                                 b.ToTable("TimeSheet");
                             });

            // Maps to a table named Activity. TimeSheet rows carry an ActivityId column, but no
            // foreign key to this table is declared.
            modelBuilder.Entity("Yummy.Work.TimesheetActivityDto",
                             b => {
                                 b.Property<int>("Id")
                                  .ValueGeneratedOnAdd();

                                 b.Property<bool?>("Archived");

                                 b.Property<string>("Category");

                                 b.Property<string>("Description");

                                 b.Property<string>("DivisionCode");

                                 b.Property<string>("GLCode");

                                 b.Property<bool>("IsPiecemeal");

                                 b.Property<bool>("IsTeam");

                                 b.Property<int?>("Order");

                                 b.Property<string>("SystemCode");

                                 b.HasKey("Id");

                                 b.ToTable("Activity");
                             });

            // From here on the blocks only add foreign keys to entities already defined above.
            // With Cascade, deleting a PickingWeighIn row also deletes every PickingWeighInTray
            // row whose WeighInId equals its key.
            modelBuilder.Entity("Yummy.Picking.PickingWeighInTray",
                             b => {
                                 b.HasOne("Yummy.Picking.PickingWeighIn")
                                  .WithMany()
                                  .HasForeignKey("WeighInId")
                                  .OnDelete(DeleteBehavior.Cascade);
                             });

            // The same cascade for the WeighIn and WeighInTray tables. WithMany is given no
            // navigation name, so neither side needs a collection property for the relationship.
            modelBuilder.Entity("Yummy.Picking.PickingWeighInTrayDto",
                             b => {
                                 b.HasOne("Yummy.Picking.PickingWeighInDto")
                                  .WithMany()
                                  .HasForeignKey("WeighInId")
                                  .OnDelete(DeleteBehavior.Cascade);
                             });

            // Deleting a PiecemealNote cascades to every PiecemealRecord row with the same
            // BatchId. Because BatchId is a required Guid, each such record has to match an
            // existing note whenever foreign keys are enforced.
            modelBuilder.Entity("Yummy.Work.LocalPiecemealRecord",
                             b => {
                                 b.HasOne("Yummy.Work.PiecemealNote")
                                  .WithMany()
                                  .HasForeignKey("BatchId")
                                  .OnDelete(DeleteBehavior.Cascade);
                             });
        }
    }
}
