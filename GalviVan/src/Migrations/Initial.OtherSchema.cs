/*
 * Builds the SQLite schema for the client data store bound to ClientDataStoreContext, and removes
 * it again. Up creates the domain tables: dishes, persons, restaurant tables and table orders. It
 * also creates queues of local creates, updates, deletes and commits, a log of incident reports,
 * and a record of synchronization runs with the entities each run received. Only the
 * received-entity table declares a foreign key, so it is created after its parent table and
 * dropped before it. Secondary indexes are added once every table exists.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using System;
using GalviVan.DataStore;

namespace GalviVan.Migrations
{
    [DbContext(typeof(ClientDataStoreContext))]
    [Migration("20181128021220_Initial")]
    public partial class Initial : Migration
    {
        /// <summary>
        /// Applies the schema in dependency order: standalone tables first, then the child table
        /// that references ClientSyncronizationRuns, then indexes over tables that must already
        /// exist.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Id is autoincremented by SQLite, so a run gets its key on insert; EndedAt and
            // EndReason are nullable, so a run row can exist before it has ended.
            migrationBuilder.CreateTable(
                name: "ClientSyncronizationRuns",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    EndedAt = table.Column<DateTime>(nullable: true),
                    EndReason = table.Column<int>(nullable: true),
                    ReceivedSyncSetEntities = table.Column<int>(nullable: false),
                    StartedAt = table.Column<DateTime>(nullable: false),
                    UpdatedEntities = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // This key is the principal that
                    // ClientSyncronizationRuns::ReceivedEntity.runId refers to.
                    table.PrimaryKey("PK_ClientSyncronizationRuns", x => x.Id);
                });

            // Dishes, Persons, RestaurantTables and TableOrders share the same bookkeeping
            // columns: a Guid Id carrying a SQLite type-mapping annotation, a non-null
            // ModificationTimestamp and an integer OptimisticLockField.
            migrationBuilder.CreateTable(
                name: "Dishes",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false)
                        .Annotation("Sqlite:TypeMapping", "uuid"),
                    Comment = table.Column<string>(nullable: true),
                    ModificationTimestamp = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(nullable: true),
                    OptimisticLockField = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Dishes", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "IncidentReports",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false)
                        .Annotation("Sqlite:TypeMapping", "uuid"),
                    ExceptionStack = table.Column<string>(nullable: true),
                    ExceptionType = table.Column<string>(nullable: true),
                    Timestamp = table.Column<DateTime>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IncidentReports", x => x.Id);
                    // The alternate key makes ExceptionType unique across reports, so inserting a
                    // second report with the same non-null ExceptionType fails instead of adding a
                    // row; because the column is nullable, SQLite's unique constraint still
                    // accepts several rows with NULL there.
                    table.UniqueConstraint("AK_IncidentReports_ExceptionType", x => x.ExceptionType);
                });

            // Holds only an id and a timestamp; no column links it to the per-entity pending
            // tables.
            migrationBuilder.CreateTable(
                name: "PendingLocalCommits",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false)
                        .Annotation("Sqlite:TypeMapping", "uuid"),
                    CommitTimestamp = table.Column<DateTime>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PendingLocalCommits", x => x.Id);
                });

            // PendingLocalCreate, PendingLocalDelete and PendingLocalUpdate identify an entity by
            // the pair (clazz, entityId), with clazz an integer, and keep the lastCommitTimestamp
            // that touched it.
            migrationBuilder.CreateTable(
                name: "PendingLocalCreate",
                columns: table => new
                {
                    clazz = table.Column<int>(nullable: false),
                    entityId = table.Column<Guid>(nullable: false)
                        .Annotation("Sqlite:TypeMapping", "uuid"),
                    lastCommitTimestamp = table.Column<DateTime>(nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows one pending create per pair: the same entityId
                    // under two clazz values gives two rows, but repeating an identical pair is
                    // rejected.
                    table.PrimaryKey("PK_PendingLocalCreate", x => new { x.clazz, x.entityId });
                });

            migrationBuilder.CreateTable(
                name: "PendingLocalDelete",
                columns: table => new
                {
                    clazz = table.Column<int>(nullable: false),
                    entityId = table.Column<Guid>(nullable: false)
                        .Annotation("Sqlite:TypeMapping", "uuid"),
                    lastCommitTimestamp = table.Column<DateTime>(nullable: false)
                },
                constraints: table =>
                {
                    // The keys are per table, so nothing in the schema stops one entity being
                    // queued in PendingLocalCreate and PendingLocalDelete at the same time.
                    table.PrimaryKey("PK_PendingLocalDelete", x => new { x.clazz, x.entityId });
                });

            // With one row per (clazz, entityId), a second update to the same entity cannot be
            // inserted as a new row; it has to change the existing row's changedProperties and
            // optimisticLockField.
            migrationBuilder.CreateTable(
                name: "PendingLocalUpdate",
                columns: table => new
                {
                    clazz = table.Column<int>(nullable: false),
                    entityId = table.Column<Guid>(nullable: false)
                        .Annotation("Sqlite:TypeMapping", "uuid"),
                    changedProperties = table.Column<string>(nullable: true),
                    lastCommitTimestamp = table.Column<DateTime>(nullable: false),
                    optimisticLockField = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PendingLocalUpdate", x => new { x.clazz, x.entityId });
                });

            migrationBuilder.CreateTable(
                name: "Persons",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false)
                        .Annotation("Sqlite:TypeMapping", "uuid"),
                    FirstName = table.Column<string>(nullable: true),
                    LastName = table.Column<string>(nullable: true),
                    ModificationTimestamp = table.Column<DateTime>(nullable: false),
                    OptimisticLockField = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Persons", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "RestaurantTables",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false)
                        .Annotation("Sqlite:TypeMapping", "uuid"),
                    ModificationTimestamp = table.Column<DateTime>(nullable: false),
                    Name = table.Column<string>(nullable: true),
                    OptimisticLockField = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RestaurantTables", x => x.Id);
                });

            // OfferedDish_ID, PlacedBy_ID and TableOfDestination_ID are non-null Guids with no
            // ForeignKey entries, so the database neither checks that the matching Dishes, Persons
            // or RestaurantTables rows exist nor removes orders when those rows are deleted.
            migrationBuilder.CreateTable(
                name: "TableOrders",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false)
                        .Annotation("Sqlite:TypeMapping", "uuid"),
                    ModificationTimestamp = table.Column<DateTime>(nullable: false),
                    OfferedDish_ID = table.Column<Guid>(nullable: false),
                    OptimisticLockField = table.Column<int>(nullable: false),
                    PlacedBy_ID = table.Column<Guid>(nullable: false),
                    PlacementTimestamp = table.Column<DateTime>(nullable: false),
                    TableOfDestination_ID = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TableOrders", x => x.Id);
                });

            // Created after ClientSyncronizationRuns because its foreign key names that table as
            // principal.
            migrationBuilder.CreateTable(
                name: "ClientSyncronizationRuns::ReceivedEntity",
                columns: table => new
                {
                    runId = table.Column<int>(nullable: false),
                    entityClass = table.Column<int>(nullable: false),
                    entityId = table.Column<Guid>(nullable: false)
                        .Annotation("Sqlite:TypeMapping", "uuid")
                },
                constraints: table =>
                {
                    // The key leads with runId, so each run records a given (entityClass,
                    // entityId) once; runs 1 and 2 may both hold entity (3, g), but run 1 cannot
                    // hold it twice.
                    table.PrimaryKey("PK_ClientSyncronizationRuns::ReceivedEntity", x => new { x.runId, x.entityClass, x.entityId });
                    // Cascade means deleting a run also deletes every received-entity row carrying
                    // its runId.
                    table.ForeignKey(
                        name: "FK_ClientSyncronizationRuns::ReceivedEntity_ClientSyncronizationRuns_runId",
                        column: x => x.runId,
                        principalTable: "ClientSyncronizationRuns",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Covers the same two columns as the primary key in reverse order, so it adds no new
            // uniqueness rule but gives lookups that filter on entityId alone a leading index
            // column.
            migrationBuilder.CreateIndex(
                name: "IX_PendingLocalCreate_entityId_clazz",
                table: "PendingLocalCreate",
                columns: new[] { "entityId", "clazz" },
                unique: true);

            // Same reversed-column unique index as for PendingLocalCreate.
            migrationBuilder.CreateIndex(
                name: "IX_PendingLocalDelete_entityId_clazz",
                table: "PendingLocalDelete",
                columns: new[] { "entityId", "clazz" },
                unique: true);

            // Same reversed-column unique index as for PendingLocalCreate.
            migrationBuilder.CreateIndex(
                name: "IX_PendingLocalUpdate_entityId_clazz",
                table: "PendingLocalUpdate",
                columns: new[] { "entityId", "clazz" },
                unique: true);

            // Non-unique because many received entities share one runId; it serves lookups and
            // cascade deletes by run.
            migrationBuilder.CreateIndex(
                name: "IX_ClientSyncronizationRuns::ReceivedEntity_runId",
                table: "ClientSyncronizationRuns::ReceivedEntity",
                column: "runId");
        }

        /// <summary>
        /// Drops every table Up created; the one required order is
        /// ClientSyncronizationRuns::ReceivedEntity before ClientSyncronizationRuns, and dropping a
        /// table also drops its indexes.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Dishes");

            migrationBuilder.DropTable(
                name: "IncidentReports");

            migrationBuilder.DropTable(
                name: "PendingLocalCommits");

            migrationBuilder.DropTable(
                name: "PendingLocalCreate");

            migrationBuilder.DropTable(
                name: "PendingLocalDelete");

            migrationBuilder.DropTable(
                name: "PendingLocalUpdate");

            migrationBuilder.DropTable(
                name: "Persons");

            migrationBuilder.DropTable(
                name: "RestaurantTables");

            migrationBuilder.DropTable(
                name: "TableOrders");

            // Dropped before its parent so its foreign key never points at a missing table.
            migrationBuilder.DropTable(
                name: "ClientSyncronizationRuns::ReceivedEntity");

            // Dropped last, once no table references it.
            migrationBuilder.DropTable(
                name: "ClientSyncronizationRuns");
        }
    }
}
