/*
 * An Entity Framework Core migration that adds a nullable text column, DivisionCode, to the
 * TrayDefinition table, and removes it again on rollback. Up and Down are exact inverses over that
 * one column. BuildTargetModel records the whole model as it stands once this migration is
 * applied: every entity, its columns, keys and indexes, and the two cascading relationships
 * declared at the end. That model has to match the entity mapping in ClientDataStoreContext at
 * this point, so its TrayDefinition block already lists DivisionCode.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using System;
using System.Collections.Generic;
using GalviVan.DataStore;

namespace GalviVan.Migrations
{
    /// <summary>
    /// DbContext ties the migration to ClientDataStoreContext, so it is only found for that
    /// context. EF sorts migrations by the Migration ID string and writes that ID to its history
    /// table once applied, so changing the ID makes an applied database see this migration as
    /// pending.
    /// </summary>
    [DbContext(typeof(ClientDataStoreContext))]
    [Migration("20190425021011_1.0.9")]
    public class _109 : Migration
    {
        /// <summary>
        /// The column is nullable, so existing rows need no default and simply hold NULL. For
        /// example, a tray definition row with Id 3 reads DivisionCode = NULL until something
        /// writes it.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "DivisionCode",
                table: "TrayDefinition",
                nullable: true);
        }

        /// <summary>
        /// Dropping the column discards any division codes stored in it; Up does not bring them
        /// back.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "DivisionCode",
                table: "TrayDefinition");
        }

        /// <summary>
        /// Entities are named by string rather than by CLR type, so this model stays fixed even if
        /// the classes it describes later change.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Records the version of the EF Core tools that built this model.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.1-servicing-10028");

            // The key is the pair FieldYear and FieldNumber, so a field number can appear once per
            // year. For example, (1, 5) and (2, 5) are separate rows.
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

            // ValueGeneratedOnAdd on the int key means the database assigns EmployeeId on insert,
            // so new employees should leave it unset.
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

            // Each row stores a Data string tagged with a RecordType. It can be found by
            // RecordGuid, by RecordId or by type, and each of the three has its own index. Both
            // identifiers are nullable, so a row may carry either one, both or neither.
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

            // Each row pairs a RecordType with a SyncTime and a long Version. RecordType has no
            // index, so finding a row by type scans the table.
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

            // The composite key allows at most one reading per station per Timestamp. Every
            // measurement is a nullable double, so a reading can leave any of them empty.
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

            // The key is a Guid marked ValueGeneratedOnAdd, so EF supplies a new Guid when none is
            // set. Id2 is a separate int with no key or index.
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

            // Rows are keyed by CultivarGuid. CultivarId is an ordinary int, not unique and not
            // indexed. DivisionCode here is plain text, with no relationship to Division declared.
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

            // The DivisionCode key is a string. The DivisionCode columns on Cultivar,
            // TrayDefinition and Activity point at it only by value, since the model declares no
            // foreign key to it.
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

            // The int key is generated by the database on insert.
            modelBuilder.Entity("Yummy.List.WarningType", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description");

                    b.HasKey("Id");

                    b.ToTable("WarningType");
                });

            // WarningType here is a string column, while the WarningType table is keyed by int; no
            // relationship links them.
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

            // WeighInId is the Guid key that PickingWeighInTray refers to. Id, EmployeeId and
            // FieldNumber are plain ints, and no relationship is declared on them.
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

            // WeighInId holds the parent weigh-in's key and is indexed for the join. WeighIn is a
            // separate nullable int that no relationship uses.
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

            // This block now includes DivisionCode, so it agrees with the column that Up adds.
            // RangeStart and RangeEnd are required ints, but the model places no check on how they
            // compare.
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

            // BatchId is indexed because it is the foreign key to PiecemealNote declared below.
            // RecordId is generated by the database on insert.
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

            // BatchId is the key that piecemeal records point to. It is a Guid marked
            // ValueGeneratedOnAdd, so EF fills it in when it is unset.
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

            // Keyed by a Guid that EF fills in when unset. CultivarId, EmployeeId and TimesheetId
            // are plain columns with no declared relationships.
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

            // TimeSheetId is the Guid key, filled in on add. Timestamp and EmployeeId are
            // required, while LunchTime and SequenceId may be NULL.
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

            // Maps to the Activity table. Its int key is generated on insert, and DivisionCode is
            // free text like on the other tables.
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

            // Each tray belongs to one weigh-in through WeighInId. The Guid is non-nullable, so
            // the link is required, and deleting a weigh-in also deletes its trays. WithMany() has
            // no navigation, so neither class exposes the other.
            modelBuilder.Entity("Yummy.Picking.PickingWeighInTray", b =>
                {
                    b.HasOne("Yummy.Picking.PickingWeighIn")
                        .WithMany()
                        .HasForeignKey("WeighInId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Each piecemeal record belongs to one note through BatchId. Deleting a PiecemealNote
            // cascades to all records with that BatchId.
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
