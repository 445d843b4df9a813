/*
 * Creates and removes the initial schema of a SQLite client database through EF Core, and records
 * the model that schema matches. Up creates the thirteen tables that have no foreign keys, then
 * the two child tables, then an index on each child's foreign-key column. Down drops the tables
 * again, always removing each child before its parent. BuildTargetModel describes the same tables
 * by entity type name, maps each type to its table with ToTable, and adds the two cascading
 * relationships at the end. Up, Down and the target model have to agree column for column, so any
 * change to one has to be mirrored in the other two.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviVan.Migrations
{
    [DbContext(typeof(global::GalviVan.DataStore.ClientDataStoreContext))]
    [Migration("20181128021220_Initial")]
    public partial class Initial : Migration
    {
        /// <summary>
        /// Creates the first fifteen tables of the client database, as the target model below
        /// describes them.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Integer keys that carry the SQLite Autoincrement annotation are assigned by the
            // database on insert, and SQLite AUTOINCREMENT does not hand out the id of a deleted
            // row again. In the target model this table belongs to TimesheetActivityDto. Archived
            // is nullable, so a row can hold true, false or no value.
            migrationBuilder.CreateTable(
                name: "Activity",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Archived = table.Column<bool>(nullable: true),
                    Category = table.Column<string>(nullable: true),
                    Description = table.Column<string>(nullable: true),
                    DivisionCode = table.Column<string>(nullable: true),
                    GLCode = table.Column<string>(nullable: true),
                    IsPiecemeal = table.Column<bool>(nullable: false),
                    Order = table.Column<int>(nullable: true),
                    SystemCode = table.Column<string>(nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_Activity", x => x.Id));

            // The Guid key has no Autoincrement annotation, so the database never fills it in. The
            // target model marks it ValueGeneratedOnAdd, and EF Core meets that for Guid keys by
            // creating the value on the client before the insert. CultivarId is an ordinary int
            // column with no unique constraint, so two rows may share it.
            migrationBuilder.CreateTable(
                name: "Cultivar",
                columns: table => new
                {
                    CultivarGuid = table.Column<Guid>(nullable: false),
                    Archived = table.Column<bool>(nullable: true),
                    CultivarId = table.Column<int>(nullable: false),
                    Description = table.Column<string>(nullable: true),
                    DivisionCode = table.Column<string>(nullable: true),
                    FreshProduceCode = table.Column<string>(nullable: true),
                    Notes = table.Column<string>(nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_Cultivar", x => x.CultivarGuid));

            // The primary key is the string DivisionCode, so each code can appear only once.
            // Nothing in the schema limits how many rows can have IsDefault set. Archived is
            // non-null here, while the Activity and Cultivar tables allow null in their Archived
            // columns.
            migrationBuilder.CreateTable(
                name: "Division",
                columns: table => new
                {
                    DivisionCode = table.Column<string>(nullable: false),
                    Archived = table.Column<bool>(nullable: false),
                    IsDefault = table.Column<bool>(nullable: false),
                    Name = table.Column<string>(nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_Division", x => x.DivisionCode));

            // The target model maps SqliteEmployee to this table. ContractorId is a required int,
            // but it has no foreign key, so the database does not check its value against any
            // other table.
            migrationBuilder.CreateTable(
                name: "Employee",
                columns: table => new
                {
                    EmployeeId = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ContractorId = table.Column<int>(nullable: false),
                    FirstName = table.Column<string>(nullable: true),
                    IsActive = table.Column<bool>(nullable: false),
                    KnownAs = table.Column<string>(nullable: true),
                    LastName = table.Column<string>(nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_Employee", x => x.EmployeeId));

            // The composite key accepts the same FieldNumber under different FieldYear values. For
            // example, FieldYear 1 with FieldNumber 7 and FieldYear 2 with FieldNumber 7 can both
            // exist, but a second row with FieldYear 1 and FieldNumber 7 is rejected. CultivarId
            // is a nullable Guid and is not linked by a foreign key to the Cultivar table.
            migrationBuilder.CreateTable(
                name: "Field",
                columns: table => new
                {
                    FieldYear = table.Column<int>(nullable: false),
                    FieldNumber = table.Column<int>(nullable: false),
                    CultivarId = table.Column<Guid>(nullable: true),
                    CultivarName = table.Column<string>(nullable: true),
                    GrowerId = table.Column<Guid>(nullable: true),
                    Location = table.Column<int>(nullable: true),
                    Name = table.Column<string>(nullable: true),
                    NumPlants = table.Column<int>(nullable: true),
                    PlantedAt = table.Column<DateTime>(nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_Field", x => new { x.FieldYear, x.FieldNumber }));

            // WeighInId is the key, and PickingWeighInTray points to it. The int Id column is
            // neither a key nor unique. Only FieldNumber is stored here, without FieldYear, so
            // there is no foreign key to the composite key of the Field table.
            migrationBuilder.CreateTable(
                name: "PickingWeighIn",
                columns: table => new
                {
                    WeighInId = table.Column<Guid>(nullable: false),
                    Cage = table.Column<int>(nullable: true),
                    EmployeeId = table.Column<int>(nullable: false),
                    FieldNumber = table.Column<int>(nullable: false),
                    GrossWeight = table.Column<float>(nullable: false),
                    Id = table.Column<int>(nullable: false),
                    PayslipId = table.Column<int>(nullable: true),
                    StationName = table.Column<string>(nullable: true),
                    WeighedAt = table.Column<DateTime>(nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_PickingWeighIn", x => x.WeighInId));

            // BatchId is the key that PiecemealRecord rows point to. Because of the cascade set on
            // that table, deleting a note also deletes all of its records. The clock times use
            // DateTimeOffset, while WorkDate is a plain DateTime.
            migrationBuilder.CreateTable(
                name: "PiecemealNote",
                columns: table => new
                {
                    BatchId = table.Column<Guid>(nullable: false),
                    ActivityId = table.Column<int>(nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(nullable: false),
                    Description = table.Column<string>(nullable: true),
                    EndTime = table.Column<DateTimeOffset>(nullable: false),
                    IsFinalised = table.Column<bool>(nullable: false),
                    LastEdited = table.Column<DateTimeOffset>(nullable: false),
                    LunchTime = table.Column<decimal>(nullable: false),
                    Rate = table.Column<decimal>(nullable: false),
                    StartTime = table.Column<DateTimeOffset>(nullable: false),
                    Unit = table.Column<string>(nullable: true),
                    WorkDate = table.Column<DateTime>(nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_PiecemealNote", x => x.BatchId));

            // The target model maps SqliteRecordSync to this table. RecordType has no unique
            // constraint, so one record type can have several rows. Version is a 64-bit integer.
            migrationBuilder.CreateTable(
                name: "Sync",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    RecordType = table.Column<string>(nullable: true),
                    SyncTime = table.Column<DateTimeOffset>(nullable: false),
                    Version = table.Column<long>(nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_Sync", x => x.Id));

            // The target model maps RawTimesheetRecord to this table. Its Guid key is created on
            // the client. ActivityId and EmployeeId are required ints, but neither is a foreign
            // key. LunchTime is a nullable double here, while the piecemeal tables store lunch
            // time as a non-null decimal.
            migrationBuilder.CreateTable(
                name: "TimeSheet",
                columns: table => new
                {
                    TimeSheetId = table.Column<Guid>(nullable: false),
                    ActivityId = table.Column<int>(nullable: false),
                    EmployeeId = table.Column<int>(nullable: false),
                    IsPiecemeal = table.Column<bool>(nullable: false),
                    LunchTime = table.Column<double>(nullable: true),
                    SequenceId = table.Column<int>(nullable: true),
                    StationName = table.Column<string>(nullable: true),
                    Timestamp = table.Column<DateTime>(nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_TimeSheet", x => x.TimeSheetId));

            // RangeStart and RangeEnd are both required ints. The schema has no check that
            // RangeStart is at most RangeEnd, and none that stops two rows from having overlapping
            // ranges. MaxWeight and PossibleTheftMinutes are optional, so a row may leave either
            // one empty.
            migrationBuilder.CreateTable(
                name: "TrayDefinition",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Description = table.Column<string>(nullable: true),
                    EmptyWeight = table.Column<float>(nullable: false),
                    IsRubbish = table.Column<bool>(nullable: false),
                    MaxWeight = table.Column<float>(nullable: true),
                    PayslipDesc = table.Column<string>(nullable: true),
                    PossibleTheftMinutes = table.Column<int>(nullable: true),
                    RangeEnd = table.Column<int>(nullable: false),
                    RangeStart = table.Column<int>(nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_TrayDefinition", x => x.Id));

            // Id is a Guid key. Id2 is a separate required int that is neither a key nor unique.
            migrationBuilder.CreateTable(
                name: "Vehicle",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Description = table.Column<string>(nullable: true),
                    Id2 = table.Column<int>(nullable: false),
                    IsDelivery = table.Column<bool>(nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_Vehicle", x => x.Id));

            // WarningType is stored as free text and has no foreign key to the int Id of the
            // WarningType table. IssuedBy, IssuedFor and Tray are nullable ints with no foreign
            // keys. AcceptedAt stays null until a value is written.
            migrationBuilder.CreateTable(
                name: "Warning",
                columns: table => new
                {
                    WarningId = table.Column<Guid>(nullable: false),
                    AcceptedAt = table.Column<DateTime>(nullable: true),
                    IsPackerWarning = table.Column<bool>(nullable: false),
                    IssuedAt = table.Column<DateTime>(nullable: false),
                    IssuedBy = table.Column<int>(nullable: true),
                    IssuedFor = table.Column<int>(nullable: true),
                    StationName = table.Column<string>(nullable: true),
                    Tray = table.Column<int>(nullable: true),
                    WarningType = table.Column<string>(nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_Warning", x => x.WarningId));

            // This lookup table has only an autoincrement Id and a nullable Description.
            migrationBuilder.CreateTable(
                name: "WarningType",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Description = table.Column<string>(nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_WarningType", x => x.Id));

            // This table is created after PickingWeighIn because its foreign key names that table,
            // which must already exist. WeighIn is a nullable int separate from WeighInId, and it
            // carries no constraint. Only WeighInId links a tray to its weigh-in.
            migrationBuilder.CreateTable(
                name: "PickingWeighInTray",
                columns: table => new
                {
                    WeignInTrayId = table.Column<Guid>(nullable: false),
                    EmptyWeight = table.Column<double>(nullable: false),
                    Id = table.Column<int>(nullable: false),
                    IsRubbish = table.Column<bool>(nullable: false),
                    Tray = table.Column<int>(nullable: false),
                    WeighIn = table.Column<int>(nullable: true),
                    WeighInId = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PickingWeighInTray", x => x.WeignInTrayId);
                    // WeighInId is required, so each tray row belongs to exactly one weigh-in.
                    // With Cascade, deleting a PickingWeighIn row also deletes every tray whose
                    // WeighInId matches it.
                    table.ForeignKey(
                        name: "FK_PickingWeighInTray_PickingWeighIn_WeighInId",
                        column: x => x.WeighInId,
                        principalTable: "PickingWeighIn",
                        principalColumn: "WeighInId",
                        onDelete: ReferentialAction.Cascade);
                });

            // This table is created after PiecemealNote, which its foreign key references.
            // RecordId is an autoincrement int. LunchTime and Quantity are required decimals.
            migrationBuilder.CreateTable(
                name: "PiecemealRecord",
                columns: table => new
                {
                    RecordId = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    BatchId = table.Column<Guid>(nullable: false),
                    EmployeeId = table.Column<int>(nullable: false),
                    LunchTime = table.Column<decimal>(nullable: false),
                    Quantity = table.Column<decimal>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PiecemealRecord", x => x.RecordId);
                    // BatchId is required, so every record belongs to one note. Deleting that note
                    // removes all of its records through this cascade.
                    table.ForeignKey(
                        name: "FK_PiecemealRecord_PiecemealNote_BatchId",
                        column: x => x.BatchId,
                        principalTable: "PiecemealNote",
                        principalColumn: "BatchId",
                        onDelete: ReferentialAction.Cascade);
                });

            // SQLite does not index foreign-key columns by itself. Without this index, finding the
            // trays of a weigh-in, or cascading a delete, would scan the whole tray table.
            migrationBuilder.CreateIndex(
                name: "IX_PickingWeighInTray_WeighInId",
                table: "PickingWeighInTray",
                column: "WeighInId");

            // The index is not unique, so one BatchId can have any number of records.
            migrationBuilder.CreateIndex(
                name: "IX_PiecemealRecord_BatchId",
                table: "PiecemealRecord",
                column: "BatchId");
        }

        /// <summary>
        /// Drops every table created by Up, which removes the schema together with all of its data.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The thirteen tables without foreign keys could be dropped in any order. The only
            // rule is that the two child tables go before the parents they reference.
            migrationBuilder.DropTable(
                name: "Activity");

            migrationBuilder.DropTable(
                name: "Cultivar");

            migrationBuilder.DropTable(
                name: "Division");

            migrationBuilder.DropTable(
                name: "Employee");

            migrationBuilder.DropTable(
                name: "Field");

            // The two child tables are dropped before PickingWeighIn and PiecemealNote, so no
            // foreign key still points at a parent when that parent is dropped.
            migrationBuilder.DropTable(
                name: "PickingWeighInTray");

            migrationBuilder.DropTable(
                name: "PiecemealRecord");

            migrationBuilder.DropTable(
                name: "Sync");

            migrationBuilder.DropTable(
                name: "TimeSheet");

            migrationBuilder.DropTable(
                name: "TrayDefinition");

            migrationBuilder.DropTable(
                name: "Vehicle");

            migrationBuilder.DropTable(
                name: "Warning");

            migrationBuilder.DropTable(
                name: "WarningType");

            // The parent tables are dropped last, after nothing refers to them any more.
            migrationBuilder.DropTable(
                name: "PickingWeighIn");

            migrationBuilder.DropTable(
                name: "PiecemealNote");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Records, as a model annotation, the EF Core version that produced this model.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.0-preview3-35497");

            // LocalPiecemealRecord is mapped to the PiecemealRecord table. Its link to
            // PiecemealNote is declared in a separate block near the end of this method.
            modelBuilder.Entity("Yummy.Work.LocalPiecemealRecord", b =>
                {
                    // ValueGeneratedOnAdd on this int key matches the Autoincrement annotation in
                    // Up, so EF Core leaves the value to the database and reads it back after the
                    // insert.
                    b.Property<int>("RecordId")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("BatchId");

                    b.Property<int>("EmployeeId");

                    b.Property<decimal>("LunchTime");

                    b.Property<decimal>("Quantity");

                    b.HasKey("RecordId");

                    // This index matches IX_PiecemealRecord_BatchId, which Up creates.
                    b.HasIndex("BatchId");

                    b.ToTable("PiecemealRecord");
                });

            modelBuilder.Entity("Yummy.Work.PiecemealNote", b =>
                {
                    // The Guid key is created on the client, because Up gives it no database-side
                    // generation.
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

            // No property here is marked as generated, so callers must set both FieldYear and
            // FieldNumber before inserting.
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

                    // The order of the key columns, FieldYear then FieldNumber, matches the
                    // composite primary key that Up creates.
                    b.HasKey("FieldYear", "FieldNumber");

                    b.ToTable("Field");
                });

            // The type name SqliteEmployee differs from the table name, and ToTable maps it to
            // Employee.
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

            // SqliteRecordSync is mapped to the Sync table, with an int key generated by the
            // database.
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

            // The Guid Id is the key. Id2 is an ordinary int property.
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

            modelBuilder.Entity("Yummy.List.Cultivar", b =>
                {
                    b.Property<Guid>("CultivarGuid")
                        .ValueGeneratedOnAdd();

                    // The nullable bool matches the nullable Archived column in Up.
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
                    // The string key is mapped to the DivisionCode column, which Up creates
                    // without any autoincrement annotation.
                    b.Property<string>("DivisionCode")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("Archived");

                    b.Property<bool>("IsDefault");

                    b.Property<string>("Name");

                    b.HasKey("DivisionCode");

                    b.ToTable("Division");
                });

            // WarningType has the same autoincrement int key and nullable Description as the table
            // that Up creates.
            modelBuilder.Entity("Yummy.List.WarningType", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description");

                    b.HasKey("Id");

                    b.ToTable("WarningType");
                });

            // Warning has a Guid key, and WarningType is declared as a plain string property,
            // matching its text column.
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

            // PickingWeighIn is the principal side of the tray relationship declared at the end of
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

            modelBuilder.Entity("Yummy.Picking.PickingWeighInTray", b =>
                {
                    // This property name has to match the key column name that Up creates,
                    // spelling included.
                    b.Property<Guid>("WeignInTrayId")
                        .ValueGeneratedOnAdd();

                    b.Property<double>("EmptyWeight");

                    b.Property<int>("Id");

                    b.Property<bool>("IsRubbish");

                    b.Property<int>("Tray");

                    // WeighIn is a plain nullable int. The relationship uses WeighInId instead.
                    b.Property<int?>("WeighIn");

                    b.Property<Guid>("WeighInId");

                    b.HasKey("WeignInTrayId");

                    // This index matches IX_PickingWeighInTray_WeighInId, which Up creates.
                    b.HasIndex("WeighInId");

                    b.ToTable("PickingWeighInTray");
                });

            // The float and nullable types declared here match the TrayDefinition columns that Up
            // creates.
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

            // RawTimesheetRecord is mapped to the TimeSheet table.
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

            // TimesheetActivityDto is mapped to the Activity table.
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

            // The relationships are declared in their own blocks, after every entity type has been
            // defined.
            modelBuilder.Entity("Yummy.Work.LocalPiecemealRecord", b =>
                {
                    // WithMany() is called without a navigation name, so neither entity has a
                    // navigation property in this model. Only the BatchId foreign key joins them,
                    // and Cascade matches ReferentialAction.Cascade in Up.
                    b.HasOne("Yummy.Work.PiecemealNote")
                        .WithMany()
                        .HasForeignKey("BatchId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Yummy.Picking.PickingWeighInTray", b =>
                {
                    // This sets the same shape for trays: a required WeighInId foreign key, no
                    // navigation properties, and cascading deletes from PickingWeighIn.
                    b.HasOne("Yummy.Picking.PickingWeighIn")
                        .WithMany()
                        .HasForeignKey("WeighInId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
