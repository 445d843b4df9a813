/*
 * Adds a nullable decimal RatePerPlant column to PlantingRecord when the migration is applied and
 * drops it when reverted.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviVan.Migrations
{
    public partial class _107 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in the table need no default value.
            migrationBuilder.AddColumn<decimal>(
                name: "RatePerPlant",
                table: "PlantingRecord",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "RatePerPlant",
                table: "PlantingRecord");
        }
    }
}
