/*
 * Up adds the WorkerTagHistory table, keyed on LocalId, and indexes on PickBox and on the new
 * table; Down reverses it. Entity Framework Core runs Up when applying this migration and Down
 * when rolling back, and the paired designer part records the model snapshot afterward.
 */
using System;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviVan.Migrations
{
    public partial class _205 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "WorkerTagHistory",
                columns: table => new
                {
                    LocalId = table.Column<Guid>(nullable: false),
                    Id = table.Column<int>(nullable: true),
                    EmployeeId = table.Column<int>(nullable: false),
                    SequenceNumber = table.Column<int>(nullable: false),
                    Thing = table.Column<int>(nullable: false),
                    TimeAssigned = table.Column<long>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WorkerTagHistory", x => x.LocalId);
                });

            migrationBuilder.CreateIndex(
                name: "IX_PickBox_PickBoxId",
                table: "PickBox",
                column: "PickBoxId");

            migrationBuilder.CreateIndex(
                name: "IX_PickBox_PickedAt",
                table: "PickBox",
                column: "PickedAt");

            // These two indexes must follow the CreateTable call above, because an index cannot be
            // created on a table that does not yet exist.
            migrationBuilder.CreateIndex(
                name: "IX_WorkerTagHistory_EmployeeId",
                table: "WorkerTagHistory",
                column: "EmployeeId");

            migrationBuilder.CreateIndex(
                name: "IX_WorkerTagHistory_TimeAssigned",
                table: "WorkerTagHistory",
                column: "TimeAssigned");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping WorkerTagHistory also removes the two indexes created on it, so only the
            // PickBox indexes need explicit DropIndex calls.
            migrationBuilder.DropTable(
                name: "WorkerTagHistory");

            migrationBuilder.DropIndex(
                name: "IX_PickBox_PickBoxId",
                table: "PickBox");

            migrationBuilder.DropIndex(
                name: "IX_PickBox_PickedAt",
                table: "PickBox");
        }
    }
}
