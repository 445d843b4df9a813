/*
 * Applies one Entity Framework Core schema step to the client data store and can reverse it. `Up`
 * adds a nullable `RecruiterId` column to `Employee` and creates the `PackedTray`, `PackingPunnet`
 * and `PunnetType` tables. `Down` drops those three tables and then the column. `BuildTargetModel`
 * does not touch the database. It describes, by entity type-name strings, the whole model as it
 * stands once this step is applied, so the migrations framework knows which tables, keys, indexes
 * and relationships exist at this point.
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
    /// The `DbContext` attribute binds this migration to `ClientDataStoreContext`. The `Migration`
    /// attribute gives the id that EF sorts on and records in its history table once `Up` succeeds.
    /// The leading digits of the id make ids sort in creation order, so renaming it changes where
    /// the step runs.
    /// </summary>
    [DbContext(typeof(ClientDataStoreContext))]
    [Migration("20190603085140_1.0.12")]
    public class _1012 : Migration
    {
        /// <summary>
        /// None of the tables created here declare foreign keys, so the three `CreateTable` calls
        /// could run in any order. The column addition is independent of them.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so `Employee` rows that already exist simply get NULL and no
            // default value is needed. The snapshot below declares it as `int?` to match.
            migrationBuilder.AddColumn<int>(
                name: "RecruiterId",
                table: "Employee",
                nullable: true);

            // The key column has no database-side generation, so each row needs a `Guid` supplied
            // on insert. The snapshot marks it `ValueGeneratedOnAdd`, which for a `Guid` key means
            // EF creates one on the client. `EmployeeId`, `PunnetTypeId` and `CultivarId` are
            // plain columns with no foreign-key constraint, so the database accepts values with no
            // matching row.
            migrationBuilder.CreateTable(
                name: "PackedTray",
                columns: table => new
                {
                    PackingTrayId = table.Column<Guid>(nullable: false),
                    CentralPalletNumber = table.Column<int>(nullable: true),
                    CultivarId = table.Column<Guid>(nullable: true),
                    EmployeeId = table.Column<int>(nullable: false),
                    GradingId = table.Column<int>(nullable: true),
                    PackedAt = table.Column<DateTime>(nullable: false),
                    PayslipId = table.Column<int>(nullable: true),
                    PunnetTypeId = table.Column<int>(nullable: false),
                    SequenceId = table.Column<int>(nullable: true),
                    SequenceNumber = table.Column<int>(nullable: true),
                    StationName = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // The primary key is `PackingTrayId` alone, so inserting two trays with the
                    // same `Guid` fails.
                    table.PrimaryKey("PK_PackedTray", x => x.PackingTrayId);
                });

            // The key column is spelled `PackingPunnetsId`, with the plural, and must keep that
            // spelling to match the property named in the snapshot entity `PackingPunnet`.
            migrationBuilder.CreateTable(
                name: "PackingPunnet",
                columns: table => new
                {
                    PackingPunnetsId = table.Column<Guid>(nullable: false),
                    EmployeeId = table.Column<int>(nullable: false),
                    IsBalance = table.Column<bool>(nullable: false),
                    IsBalanceOpening = table.Column<bool>(nullable: false),
                    IssuedAt = table.Column<DateTime>(nullable: false),
                    PayslipId = table.Column<int>(nullable: true),
                    PunnetTypeId = table.Column<int>(nullable: false),
                    Quantity = table.Column<int>(nullable: false),
                    Receipt = table.Column<string>(nullable: true),
                    SequenceId = table.Column<int>(nullable: true),
                    StationName = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // The key is the single `Guid` column. `EmployeeId` and `PunnetTypeId` carry
                    // no constraint here either.
                    table.PrimaryKey("PK_PackingPunnet", x => x.PackingPunnetsId);
                });

            // This table is the only one in this step with a database-generated key. The
            // `Sqlite:Autoincrement` annotation makes SQLite assign ascending integer ids. With
            // AUTOINCREMENT, SQLite does not reuse the id of a deleted row.
            migrationBuilder.CreateTable(
                name: "PunnetType",
                columns: table => new
                {
                    PunnetTypeId = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Archived = table.Column<bool>(nullable: true),
                    DefaultTrayCount = table.Column<int>(nullable: false),
                    Description = table.Column<string>(nullable: true),
                    DisplayOrder = table.Column<int>(nullable: false),
                    FreshInnerUnitCode = table.Column<string>(nullable: true),
                    FreshOuterUnitCode = table.Column<string>(nullable: true),
                    IsSeconds = table.Column<bool>(nullable: false),
                    PayPerTray = table.Column<decimal>(nullable: true),
                    PayslipDesc = table.Column<string>(nullable: true),
                    Weight = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // The key is the integer id alone. `Archived` and `PayPerTray` are the
                    // nullable columns, matching `bool?` and `decimal?` in the snapshot.
                    table.PrimaryKey("PK_PunnetType", x => x.PunnetTypeId);
                });
        }

        /// <summary>
        /// Reverses `Up`. The three tables are dropped first, which discards all of their rows, and
        /// the `Employee` column is removed last.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "PackedTray");

            migrationBuilder.DropTable(
                name: "PackingPunnet");

            migrationBuilder.DropTable(
                name: "PunnetType");

            migrationBuilder.DropColumn(
                name: "RecruiterId",
                table: "Employee");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Records the EF Core tooling version stored with this model description.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.4-servicing-10062");

            // The composite key of `FieldYear` plus `FieldNumber` lets the same field number
            // appear once per year. A second row with the same pair is rejected.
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

            // Mapped to the `Employee` table that `Up` alters. `RecruiterId` is `int?`, matching
            // the nullable column added above.
            modelBuilder.Entity("GalviVan.DataStore.SqliteEmployee", b =>
                {
                    // `ValueGeneratedOnAdd` on an integer key leaves it to the database to assign
                    // the value when a row is inserted.
                    b.Property<int>("EmployeeId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("ContractorId");

                    b.Property<string>("FirstName");

                    b.Property<bool>("IsActive");

                    b.Property<string>("KnownAs");

                    b.Property<string>("LastName");

                    b.Property<int?>("RecruiterId");

                    b.HasKey("EmployeeId");

                    b.ToTable("Employee");
                });

            // Each row in `Records` holds a `Data` string tagged with `RecordType` and with an
            // optional `Guid` id and an optional int id. Each of those three columns has its own
            // non-unique single-column index for lookups, and nothing prevents duplicate values in
            // them.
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

            // Each `Sync` row stores a `RecordType` with a `SyncTime` and a 64-bit `Version`. The
            // `int` `Id` is the only key, so several rows may share a `RecordType`.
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

            // The composite key allows one reading per station per `Timestamp`, so saving a second
            // record with the same pair fails. Every measurement is nullable, so a row may carry
            // only some readings.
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

            // The `Guid` `Id` is the key. `Id2` is an ordinary integer column with no uniqueness
            // or index.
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

            // The key is `CultivarGuid`. `CultivarId` is a separate non-key integer. Other
            // entities refer to cultivars by a column named `CultivarId` typed `Guid?` in
            // `PackedTray` but `int?` in `PlantingRecord`, and no relationship is declared for
            // either.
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

            // A string key. `Archived` and `IsDefault` are non-nullable here, unlike the nullable
            // `Archived` on `Cultivar` and `PunnetType`.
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

            // Matches the table created in `Up` column for column. A non-nullable CLR type here
            // pairs with a `nullable: false` column there, so changing one side requires changing
            // the other.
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

                    b.HasKey("Id");

                    b.ToTable("WarningType");
                });

            // Matches the `PackedTray` table from `Up`. `PackedAt` is required. Pallet, grading,
            // payslip and sequence values are optional.
            modelBuilder.Entity("Yummy.Packing.PackedTray", b =>
                {
                    b.Property<Guid>("PackingTrayId")
                        .ValueGeneratedOnAdd();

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

            // The entity sits in a nested namespace but maps to the plain `PackingPunnet` table.
            // Its columns mirror the `CreateTable` call above, including the two required `bool`
            // flags and the required `Quantity`.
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

            // `WarningType` is stored as a string and is not linked to the `WarningType` entity,
            // whose key is an `int` `Id`. `AcceptedAt` stays null until a value is set.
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

            // Keyed by `WeighInId`. The integer `Id` is an ordinary column. Trays point back to
            // this key through the relationship declared near the end.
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

            // The key property is spelled `WeignInTrayId` and must keep that spelling to match the
            // column. `WeighInId` carries the relationship and is indexed. The separate `int?`
            // `WeighIn` column takes no part in any relationship.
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

            // An `int` key with a required `EmptyWeight` and required `RangeStart`/`RangeEnd`
            // integers. No check constraint ties the two range values together.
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

            // Mapped to `PiecemealRecord`. The index on `BatchId` backs the foreign key to
            // `PiecemealNote` declared at the end, and `BatchId` is required, so every record
            // belongs to a note.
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

            // Keyed by `BatchId`, which is also the key that piecemeal records reference. The time
            // fields are `DateTimeOffset` but `WorkDate` is a plain `DateTime`, so only the former
            // keep an offset.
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

            // The key property is literally named `Guid`. `CreatedAt` is required, and
            // `ModifiedAt` stays null until a value is set.
            modelBuilder.Entity("Yummy.Work.Planting.PlantingRecord", b =>
                {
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

                    b.Property<decimal?>("RatePerPlant");

                    b.Property<int?>("RowNumber");

                    b.Property<int?>("RunnerGrowerId");

                    b.Property<string>("StationName");

                    b.Property<int?>("TimesheetId");

                    b.HasKey("Guid");

                    b.ToTable("PlantingRecord");
                });

            // Mapped to the `TimeSheet` table and keyed by `TimeSheetId`. `ActivityId` is a plain
            // integer with no relationship to `Activity` declared.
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

            // Mapped to `Activity`, with `ValueGeneratedOnAdd` on its integer key. `Order` is
            // nullable, so rows may lack a sort position.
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

            // Relationships are declared after all entities. Each `PickingWeighInTray` references
            // one `PickingWeighIn` through `WeighInId`, with no navigation properties named.
            // Cascade delete means removing a weigh-in also removes its trays.
            modelBuilder.Entity("Yummy.Picking.PickingWeighInTray", b =>
                {
                    b.HasOne("Yummy.Picking.PickingWeighIn")
                        .WithMany()
                        .HasForeignKey("WeighInId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // The same one-to-many pattern links `PiecemealNote` to `LocalPiecemealRecord` through
            // `BatchId`, and deleting a note deletes its records. These two are the only
            // relationships in the model, so every other id column here is unenforced.
            modelBuilder.Entity("Yummy.Work.LocalPiecemealRecord", b =>
                {
                    b.HasOne("Yummy.Work.PiecemealNote")
                        .WithMany()
                        .HasForeignKey("BatchId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
