#pragma warning disable 1591

using System;
using Microsoft.EntityFrameworkCore;

namespace GalviVan.Migrations.EventStoreMigrations
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(global::GalviVan.EventStore.ClientEventContext))]
    [global::Microsoft.EntityFrameworkCore.Migrations.MigrationAttribute("20200220045638_Actual_Initial")]
    public class Actual_Initial : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        protected override void Up(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(@"
                    CREATE TABLE IF NOT EXISTS ""Events"" (
                    ""Id"" INTEGER NOT NULL CONSTRAINT ""PK_Events"" PRIMARY KEY AUTOINCREMENT,
                    ""EventId"" TEXT NOT NULL,
                    ""AggregateId"" TEXT NULL,
                    ""Data"" TEXT NULL,
                    ""EventType"" TEXT NULL,
                    ""Version"" INTEGER NULL,
                    ""Synced"" INTEGER NOT NULL,
                    ""OrgCode"" TEXT NULL,
                    ""Username"" TEXT NULL,
                    ""StationName"" TEXT NULL,
                    ""Time"" TEXT NOT NULL,
                    ""Stream"" INTEGER NULL
                );

                DROP TABLE IF EXISTS ""Process"";

                CREATE TABLE ""Process"" (
                    ""ProcessId"" INTEGER NOT NULL CONSTRAINT ""PK_Process"" PRIMARY KEY AUTOINCREMENT,
                    ""LastRun"" INTEGER NOT NULL
                );

                CREATE INDEX IF NOT EXISTS ""IX_Events_Stream"" ON ""Events"" (""Stream"");

                CREATE INDEX IF NOT EXISTS ""IX_Events_Synced"" ON ""Events"" (""Synced"");
                ");
        }

        protected override void Down(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Events");

            migrationBuilder.DropTable(
                name: "Process");
        }

        protected override void BuildTargetModel(global::Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.1");

            modelBuilder.Entity("GalviVan.EventStore.SqliteClientEvent", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("AggregateId")
                        .HasColumnType("TEXT");

                    b.Property<string>("Data")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("EventId")
                        .HasColumnType("TEXT");

                    b.Property<string>("EventType")
                        .HasColumnType("TEXT");

                    b.Property<string>("OrgCode")
                        .HasColumnType("TEXT");

                    b.Property<string>("StationName")
                        .HasColumnType("TEXT");

                    b.Property<int?>("Stream")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Synced")
                        .HasColumnType("INTEGER");

                    b.Property<DateTimeOffset>("Time")
                        .HasColumnType("TEXT");

                    b.Property<string>("Username")
                        .HasColumnType("TEXT");

                    b.Property<long?>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("Stream");

                    b.HasIndex("Synced");

                    b.ToTable("Events");
                });

            modelBuilder.Entity("GalviVan.EventStore.SqliteClientProcess", b =>
                {
                    b.Property<int>("ProcessId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("LastRun")
                        .HasColumnType("INTEGER");

                    b.HasKey("ProcessId");

                    b.ToTable("Process");
                });
#pragma warning restore 612, 618
        }
    }
}
