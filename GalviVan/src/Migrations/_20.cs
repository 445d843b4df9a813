/*
 * Applies one schema step to the SQLite store. Up adds a nullable BatchNumberGuid column to
 * PackedTray and creates the BatchNumber and ContractGrower tables. Down drops both tables and
 * then removes that column. The two methods are meant to be exact inverses, so any change to one
 * needs the matching change in the other.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviVan.Migrations
{
    public partial class _20 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in PackedTray stay valid with no value. No foreign key to
            // BatchNumber is declared, so the database does not check this column against that
            // table.
            migrationBuilder.AddColumn<Guid>(
                name: "BatchNumberGuid",
                table: "PackedTray",
                nullable: true);

            // The key column has no autoincrement annotation, so each BatchNumberGuid must be
            // supplied when a row is added rather than generated by the database.
            migrationBuilder.CreateTable(
                name: "BatchNumber",
                columns: table => new
                {
                    BatchNumberGuid = table.Column<Guid>(nullable: false),
                    Id = table.Column<int>(nullable: true),
                    StartTime = table.Column<DateTime>(nullable: false),
                    DivisionCode = table.Column<string>(nullable: true),
                    SourceLocationId = table.Column<int>(nullable: true),
                    ContractGrowerId = table.Column<int>(nullable: true),
                    CultivarId = table.Column<Guid>(nullable: true),
                    PackLocationId = table.Column<int>(nullable: false),
                    DisplayCode = table.Column<string>(nullable: true),
                    StationName = table.Column<string>(nullable: true),
                    Created = table.Column<long>(nullable: false),
                    Notes = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BatchNumber", x => x.BatchNumberGuid);
                });

            // Id uses SQLite autoincrement, so the database assigns ids and does not reuse ids
            // from deleted rows.
            migrationBuilder.CreateTable(
                name: "ContractGrower",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    OrgCode = table.Column<string>(nullable: true),
                    Name = table.Column<string>(nullable: true),
                    Abbreviation = table.Column<string>(nullable: true),
                    IsActive = table.Column<bool>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ContractGrower", x => x.Id);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "BatchNumber");

            migrationBuilder.DropTable(
                name: "ContractGrower");

            // Runs last, undoing the first step of Up.
            migrationBuilder.DropColumn(
                name: "BatchNumberGuid",
                table: "PackedTray");
        }
    }
}
