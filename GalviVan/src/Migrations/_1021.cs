/*
 * Adds a PickBox table to the client data store and records the entity model as it stands once
 * that table exists. Up creates the table with a GUID primary key and fourteen columns, and Down
 * drops it again, so running Up and then Down returns the schema to its prior shape.
 * BuildTargetModel touches no database. It describes each entity's properties, keys, indexes,
 * table names and relationships as EF Core should see them after this step. The PickBox entry
 * there mirrors the columns Up creates, and the three relationship blocks at the end attach
 * cascade-deleting foreign keys to entities declared earlier in the same method.
 */
namespace GalviVan.Migrations
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using System;
    using GalviVan.DataStore;

    /// <summary>
    /// The DbContext attribute ties this migration to ClientDataStoreContext. The Migration ID
    /// orders it among the other migrations and is written to the migrations history table once Up
    /// succeeds. If the ID is renamed, a database that already applied this step will treat it as
    /// new and try to create PickBox a second time.
    /// </summary>
    [DbContext(typeof(ClientDataStoreContext))]
    [Migration("20191205141035_1.0.21")]
    public class _1021 : Migration
    {
        /// <summary>
        /// Runs when the database is migrated forward past this step. It only creates a new table,
        /// so existing tables and their rows are left as they are.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only BatchUnitNumber, PayslipId, PickBoxId and StationName accept NULL; inserts must
            // supply every other column. PickedAt is stored as a 64-bit integer rather than a date
            // type. FillFactorNumerator and FillFactorDenominator are bytes, so each holds 0 to
            // 255, and the schema adds no further range check on them.
            migrationBuilder.CreateTable(
                name: "PickBox",
                columns: table => new
                {
                    PickBoxGuid = table.Column<Guid>(nullable: false),
                    BatchUnitNumber = table.Column<int>(nullable: true),
                    EmployeeId = table.Column<int>(nullable: false),
                    EmptyWeight = table.Column<float>(nullable: false),
                    FieldNumber = table.Column<int>(nullable: false),
                    FillFactorDenominator = table.Column<byte>(nullable: false),
                    FillFactorNumerator = table.Column<byte>(nullable: false),
                    NetWeight = table.Column<float>(nullable: false),
                    PayslipId = table.Column<int>(nullable: true),
                    PickBoxId = table.Column<int>(nullable: true),
                    PickedAt = table.Column<long>(nullable: false),
                    SequenceNumber = table.Column<int>(nullable: false),
                    StationName = table.Column<string>(nullable: true),
                    TrayNumber = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // The key is the GUID column alone, so two rows with the same PickBoxGuid are
                    // rejected. PickBoxId is an ordinary nullable column, not part of the key, so
                    // it may repeat or be empty.
                    table.PrimaryKey("PK_PickBox", x => x.PickBoxGuid);
                });
        }

        /// <summary>
        /// Reverses Up by dropping the whole table, so every PickBox row stored since Up ran is
        /// lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "PickBox");
        }

        /// <summary>
        /// Describes the full model after this migration. Migration tooling compares it with the
        /// context's current model when the next migration is added. If an entity here drifts from
        /// the real mapping, the next migration will contain spurious or missing schema changes.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Records which EF Core tooling produced this model. It does not affect the schema.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.4-servicing-10062");

            // The key is composite (FieldYear, FieldNumber), and neither part is marked as
            // generated, so callers must set both. Two fields may share a number if their years
            // differ, e.g. (1, 5) and (2, 5) are distinct rows.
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

            // Uses the same composite year-and-number key as Field but maps to its own
            // FieldSummary table. Nothing in the model links the two tables.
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

            // EmployeeId is generated on insert and also indexed. The separate IsActive index
            // supports lookups filtered on the active flag.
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

            // A loosely typed store that keeps each payload in Data, tagged by RecordType. A row
            // can be found through the nullable RecordGuid or the nullable RecordId, and each of
            // those, like RecordType, has its own index. The Id surrogate key is generated on
            // insert.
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

            // Holds a SyncTime and a Version per row. RecordType carries neither an index nor a
            // uniqueness rule, so several Sync rows may share one record type.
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

            // The composite key (StationId, Timestamp) allows one reading per station per instant,
            // and a second insert with the same pair fails. All measurements are nullable, so a
            // reading may omit any of them.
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

            // Id is a GUID generated on add. Id2 is a plain required integer with no key or index
            // role.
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

            // A list entity whose integer Id is generated on insert. IsActive is required, while
            // the text columns are nullable.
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

            // Keyed by CultivarGuid. CultivarId is a separate required integer that is not a key,
            // so it may repeat. Archived is a nullable bool, so "unknown" is distinct from false.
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

            // The key is the string DivisionCode. Unlike Cultivar, Archived here is a required
            // bool.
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

            // Order is a required integer, but nothing enforces its uniqueness, so two grades may
            // share an Order value.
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

            // Unlike FruitGrade, the key is a string Id rather than an integer.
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

            // PayPerTray is a nullable decimal, so a punnet type can exist with no pay rate.
            // Weight, DefaultTrayCount and DisplayOrder are required integers.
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

            // SystemCode is an ordinary nullable string. No index or uniqueness rule applies to
            // it.
            modelBuilder.Entity("Yummy.List.WarningType", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description");

                    b.Property<string>("SystemCode");

                    b.HasKey("Id");

                    b.ToTable("WarningType");
                });

            // Keyed by BatchNumberGuid. Id is a separate nullable integer, so a batch can exist
            // before it has one. Created is stored as a long, while StartTime is a DateTime.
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

            // Keyed by PackingTrayId. BatchNumberGuid, CultivarId and PunnetTypeId are plain
            // columns with no relationship declared in this model, so matching rows are not
            // required elsewhere.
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

            // Quantity and PunnetTypeId are required. IsBalance and IsBalanceOpening are
            // independent flags, and the model places no rule on combining them.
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

            // WarningType here is a string column. It has no relationship to the WarningType
            // entity above. IssuedBy, IssuedFor and Tray are nullable integers.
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

            // Must list the same names, types and nullability as the columns Up creates. Otherwise
            // the next migration will try to alter PickBox. The GUID key is marked generated on
            // add, so EF Core supplies a value for inserts that leave it unset.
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

                    b.Property<int>("SequenceNumber");

                    b.Property<string>("StationName");

                    b.Property<int>("TrayNumber");

                    b.HasKey("PickBoxGuid");

                    b.ToTable("PickBox");
                });

            // Maps to the PickingWeighIn table and is the principal of the cascade relationship
            // declared near the end of this method.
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

            // A second weigh-in shape stored in its own WeighIn table. It lacks PayslipId, and it
            // indexes WeighedAt to support time-based queries.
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

            // The key property is spelled WeignInTrayId, and that spelling is the column name.
            // WeighInId is the required GUID foreign key and is indexed. WeighIn is an unrelated
            // nullable integer.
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

            // A reduced tray shape in the WeighInTray table. Its indexed WeighInId is the foreign
            // key to PickingWeighInDto.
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

            // RangeStart and RangeEnd are required integers. The model does not enforce RangeStart
            // ≤ RangeEnd. MaxWeight, FruitWeight and PossibleTheftMinutes are nullable, so any of
            // them may be unset.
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

            // The integer RecordId is generated on insert. BatchId is required and indexed, and it
            // is the foreign key to PiecemealNote declared below. Start, finish and lunch times
            // may each be absent.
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

            // Keyed by BatchId, and that is the value LocalPiecemealRecord rows point to. The
            // times here are DateTimeOffset and required, whereas WorkDate is a plain DateTime.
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

            // Maps to the TimeSheet table, with Timestamp indexed for time-range queries.
            // LunchTime is a nullable double, so a row need not carry one.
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

            // Maps to the Activity table. Order is nullable, so activities may lack a display
            // position.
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

            // Every PickingWeighInTray must reference an existing PickingWeighIn through
            // WeighInId. Deleting a weigh-in also deletes its trays. WithMany has no argument, so
            // neither side has a navigation property, and the link exists only through the key
            // value.
            modelBuilder.Entity("Yummy.Picking.PickingWeighInTray", b =>
                {
                    b.HasOne("Yummy.Picking.PickingWeighIn")
                        .WithMany()
                        .HasForeignKey("WeighInId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Applies the same rule to the DTO pair. Each WeighInTray row needs a WeighIn row with
            // a matching WeighInId, and deleting that row removes its trays.
            modelBuilder.Entity("Yummy.Picking.PickingWeighInTrayDto", b =>
                {
                    b.HasOne("Yummy.Picking.PickingWeighInDto")
                        .WithMany()
                        .HasForeignKey("WeighInId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Each PiecemealRecord row must point through BatchId to an existing PiecemealNote.
            // Deleting a note cascades to all records that share its BatchId.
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
