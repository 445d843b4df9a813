/*
 * Rebuilds the Sync table so its Version column accepts nulls, and Down rebuilds it with Version
 * required. Both directions drop and recreate the table instead of altering the column, so its
 * rows are lost either way.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviVan.Migrations
{
    public partial class _207_sync : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The old table must be dropped first because the new one reuses the name Sync.
            migrationBuilder.DropTable(
                name: "Sync");

            // Matches the schema Down creates, except that Version is nullable here.
            migrationBuilder.CreateTable(
                name: "Sync",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    RecordType = table.Column<string>(nullable: true),
                    SyncTime = table.Column<DateTimeOffset>(nullable: false),
                    Version = table.Column<long>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Sync", x => x.Id);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Sync");

            // The table is recreated empty, so no existing null versions can conflict with the
            // required Version column.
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
                constraints: table =>
                {
                    table.PrimaryKey("PK_Sync", x => x.Id);
                });
        }
    }
}
