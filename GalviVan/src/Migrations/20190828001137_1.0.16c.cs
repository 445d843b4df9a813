/*
 * An Entity Framework Core migration. Up drops the PlantingRecord table, adds a nullable
 * SystemCode column to WarningType and Warning, creates six tables (FieldSummary, FruitGrade,
 * FruitSize, Location, WeighIn, WeighInTray) and adds five indexes. Down undoes those steps. The
 * Sqlite:Autoincrement annotations tie the schema to the SQLite provider. The migrations runner
 * calls Up when applying the migration and Down when reverting it, and the order of steps inside
 * each method matters wherever a foreign key or index depends on another table.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviVan.Migrations
{
    public partial class _1016c : Migration
    {
        /// <summary>
        /// Steps run in the order written. WeighIn is created before WeighInTray so the foreign key
        /// has a principal table. Each index is created after the table it covers.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the table discards every row it holds. Down recreates only its columns and
            // key, so that data does not come back on rollback.
            migrationBuilder.DropTable(
                name: "PlantingRecord");

            // The column is nullable, so existing WarningType rows get NULL and no default value
            // is needed. The same holds for Warning below.
            migrationBuilder.AddColumn<string>(
                name: "SystemCode",
                table: "WarningType",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "SystemCode",
                table: "Warning",
                nullable: true);

            migrationBuilder.CreateTable(
                name: "FieldSummary",
                columns: table => new
                {
                    FieldYear = table.Column<int>(nullable: false),
                    FieldNumber = table.Column<int>(nullable: false),
                    CultivarId = table.Column<Guid>(nullable: true),
                    Location = table.Column<int>(nullable: true),
                    Name = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // The composite key makes the pair unique rather than either column alone. For
                    // example, (1, 5) and (2, 5) can both exist, but a second (1, 5) is rejected.
                    table.PrimaryKey("PK_FieldSummary", x => new { x.FieldYear, x.FieldNumber });
                });

            migrationBuilder.CreateTable(
                name: "FruitGrade",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Description = table.Column<string>(nullable: true),
                    FreshGradeCode = table.Column<string>(nullable: true),
                    Order = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // Id is an integer column marked Autoincrement, so SQLite assigns it when a
                    // row is inserted without one.
                    table.PrimaryKey("PK_FruitGrade", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "FruitSize",
                columns: table => new
                {
                    Id = table.Column<string>(nullable: false),
                    Description = table.Column<string>(nullable: true),
                    FreshSizeCode = table.Column<string>(nullable: true),
                    Order = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // Unlike FruitGrade, this key is a string with no autoincrement, so every
                    // insert must supply its own unique Id.
                    table.PrimaryKey("PK_FruitSize", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Location",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    LocationName = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Location", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "WeighIn",
                columns: table => new
                {
                    WeighInId = table.Column<Guid>(nullable: false),
                    FieldNumber = table.Column<int>(nullable: false),
                    Id = table.Column<int>(nullable: false),
                    WeighedAt = table.Column<DateTime>(nullable: false),
                    StationName = table.Column<string>(nullable: true),
                    EmployeeId = table.Column<int>(nullable: false),
                    Cage = table.Column<int>(nullable: true),
                    GrossWeight = table.Column<float>(nullable: false)
                },
                constraints: table =>
                {
                    // The key is the Guid WeighInId. The integer Id column is neither a key nor
                    // indexed, so the schema does not make it unique.
                    table.PrimaryKey("PK_WeighIn", x => x.WeighInId);
                });

            migrationBuilder.CreateTable(
                name: "WeighInTray",
                columns: table => new
                {
                    WeighInTrayId = table.Column<Guid>(nullable: false),
                    WeighInId = table.Column<Guid>(nullable: false),
                    Tray = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WeighInTray", x => x.WeighInTrayId);
                    // With Cascade, deleting a WeighIn row also deletes every WeighInTray row that
                    // references it. Inserting a tray requires its WeighInId to already exist in
                    // WeighIn.
                    table.ForeignKey(
                        name: "FK_WeighInTray_WeighIn_WeighInId",
                        column: x => x.WeighInId,
                        principalTable: "WeighIn",
                        principalColumn: "WeighInId",
                        onDelete: ReferentialAction.Cascade);
                });

            // This index and the two Employee indexes assume those tables and columns already
            // exist from earlier migrations. Otherwise this step fails.
            migrationBuilder.CreateIndex(
                name: "IX_TimeSheet_Timestamp",
                table: "TimeSheet",
                column: "Timestamp");

            migrationBuilder.CreateIndex(
                name: "IX_Employee_EmployeeId",
                table: "Employee",
                column: "EmployeeId");

            migrationBuilder.CreateIndex(
                name: "IX_Employee_IsActive",
                table: "Employee",
                column: "IsActive");

            migrationBuilder.CreateIndex(
                name: "IX_WeighIn_WeighedAt",
                table: "WeighIn",
                column: "WeighedAt");

            // An index on the foreign-key column speeds up finding a weigh-in's trays and the row
            // lookups that a cascade delete performs.
            migrationBuilder.CreateIndex(
                name: "IX_WeighInTray_WeighInId",
                table: "WeighInTray",
                column: "WeighInId");
        }

        /// <summary>
        /// WeighInTray is dropped before WeighIn because it references WeighIn. The indexes on
        /// WeighIn and WeighInTray have no DropIndex here, because dropping those tables removes
        /// them.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "FieldSummary");

            migrationBuilder.DropTable(
                name: "FruitGrade");

            migrationBuilder.DropTable(
                name: "FruitSize");

            migrationBuilder.DropTable(
                name: "Location");

            migrationBuilder.DropTable(
                name: "WeighInTray");

            migrationBuilder.DropTable(
                name: "WeighIn");

            migrationBuilder.DropIndex(
                name: "IX_TimeSheet_Timestamp",
                table: "TimeSheet");

            migrationBuilder.DropIndex(
                name: "IX_Employee_EmployeeId",
                table: "Employee");

            migrationBuilder.DropIndex(
                name: "IX_Employee_IsActive",
                table: "Employee");

            // Removing SystemCode discards any values written to it since Up ran.
            migrationBuilder.DropColumn(
                name: "SystemCode",
                table: "WarningType");

            migrationBuilder.DropColumn(
                name: "SystemCode",
                table: "Warning");

            // Recreates the table dropped in Up with its previous columns but no rows.
            migrationBuilder.CreateTable(
                name: "PlantingRecord",
                columns: table => new
                {
                    Guid = table.Column<Guid>(nullable: false),
                    LocationId = table.Column<int>(nullable: true),
                    Date = table.Column<DateTimeOffset>(nullable: false),
                    FieldId = table.Column<string>(nullable: true),
                    RowCount = table.Column<int>(nullable: true),
                    CultivarId = table.Column<int>(nullable: false),
                    EmployeeCode = table.Column<int>(nullable: false),
                    PlantedAt = table.Column<DateTimeOffset>(nullable: true),
                    PunnetSize = table.Column<int>(nullable: false),
                    Hectares = table.Column<decimal>(nullable: true),
                    RepaidPunnets = table.Column<int>(nullable: true),
                    Status = table.Column<int>(nullable: true),
                    Centroids = table.Column<string>(nullable: true),
                    NumPlants = table.Column<int>(nullable: true)
                },
                constraints: table =>
                {
                    // The primary key is the column named Guid. Any rows restored by other means
                    // must supply a unique value there.
                    table.PrimaryKey("PK_PlantingRecord", x => x.Guid);
                });
        }
    }
}
