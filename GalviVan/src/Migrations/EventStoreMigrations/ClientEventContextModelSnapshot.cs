/*
 * Records the current model of ClientEventContext for the SQLite event store: an Events table of
 * stored events and a Process table. When a new migration is added, Entity Framework Core compares
 * the live model with this snapshot to decide what changed, so the snapshot must match the model
 * after the latest migration.
 */
#pragma warning disable 1591

using System;
using Microsoft.EntityFrameworkCore;

namespace GalviVan.Migrations.EventStoreMigrations
{
    /// <summary>
    /// Ties this snapshot to ClientEventContext, so Entity Framework Core uses it only for that
    /// context.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(global::GalviVan.EventStore.ClientEventContext))]
    internal class ClientEventContextModelSnapshot : global::Microsoft.EntityFrameworkCore.Infrastructure.ModelSnapshot
    {
        protected override void BuildModel(global::Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.1");

            // Maps each stored event to the Events table.
            modelBuilder.Entity("GalviVan.EventStore.SqliteClientEvent", b =>
                {
                    // 64-bit surrogate key, generated by the database on insert.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Nullable Guid, stored as TEXT as SQLite has no Guid type.
                    b.Property<Guid?>("AggregateId")
                        .HasColumnType("TEXT");

                    b.Property<string>("Data")
                        .HasColumnType("TEXT");

                    // Required Guid, unlike the nullable AggregateId.
                    b.Property<Guid>("EventId")
                        .HasColumnType("TEXT");

                    b.Property<string>("EventType")
                        .HasColumnType("TEXT");

                    b.Property<string>("OrgCode")
                        .HasColumnType("TEXT");

                    b.Property<string>("StationName")
                        .HasColumnType("TEXT");

                    // Nullable stream number; indexed below.
                    b.Property<int?>("Stream")
                        .HasColumnType("INTEGER");

                    // SQLite has no boolean type, so the flag is stored as an INTEGER 0 or 1.
                    b.Property<bool>("Synced")
                        .HasColumnType("INTEGER");

                    // DateTimeOffset is kept as TEXT so that its offset is preserved.
                    b.Property<DateTimeOffset>("Time")
                        .HasColumnType("TEXT");

                    b.Property<string>("Username")
                        .HasColumnType("TEXT");

                    b.Property<long?>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    // The indexes on Stream and Synced speed up queries that filter on those
                    // columns.
                    b.HasIndex("Stream");

                    b.HasIndex("Synced");

                    b.ToTable("Events");
                });

            modelBuilder.Entity("GalviVan.EventStore.SqliteClientProcess", b =>
                {
                    // Integer key generated on insert.
                    b.Property<int>("ProcessId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Stored as a 64-bit INTEGER, not as a date type.
                    b.Property<long>("LastRun")
                        .HasColumnType("INTEGER");

                    b.HasKey("ProcessId");

                    b.ToTable("Process");
                });
#pragma warning restore 612, 618
        }
    }
}
