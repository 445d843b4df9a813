/*
 * Adds nullable FruitWeight (decimal) and TrayType (int) columns to the TrayDefinition table on
 * upgrade, and drops them on rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviVan.Migrations
{
    public partial class _105U : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows need no default value and are left null.
            migrationBuilder.AddColumn<decimal>(
                name: "FruitWeight",
                table: "TrayDefinition",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "TrayType",
                table: "TrayDefinition",
                nullable: true);
        }

        /// <summary>
        /// Any values stored in these two columns are lost on rollback.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "FruitWeight",
                table: "TrayDefinition");

            migrationBuilder.DropColumn(
                name: "TrayType",
                table: "TrayDefinition");
        }
    }
}
