using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using GalviVan.DataStore;
using Yummy.Picking;

namespace GalviVan.Migrations
{
    [DbContext(typeof(ClientDataStoreContext))]
    [Migration("20190219034839_1.0.5U")]
    partial class _105U
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.1-servicing-10028");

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

                    b.HasKey("StationId", "Timestamp");

                    b.ToTable("WeatherRecord");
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

            modelBuilder.Entity("Yummy.List.WarningType", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description");

                    b.HasKey("Id");

                    b.ToTable("WarningType");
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

                    b.Property<int?>("Tray");

                    b.Property<string>("WarningType");

                    b.HasKey("WarningId");

                    b.ToTable("Warning");
                });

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

            modelBuilder.Entity("Yummy.Picking.PickingWeighInTray", b =>
                {
                    b.HasOne("Yummy.Picking.PickingWeighIn")
                        .WithMany()
                        .HasForeignKey("WeighInId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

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
