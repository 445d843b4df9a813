/*
 * Creates and removes the Field table as an Entity Framework Core migration bound to
 * ClientDataStoreContext, with Up building it and Down undoing it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using GalviVan.DataStore;

namespace GalviVan.Migrations
{
    [DbContext(typeof(ClientDataStoreContext))]
    [Migration("20181128021220_Initial")]
    public partial class Initial : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every column is non-nullable, so each insert must supply all nine values; the
            // composite key allows one field number to repeat across years, but only once per
            // year, for example (2018, 5) and (2019, 5).
            migrationBuilder.CreateTable(
                name: "Field",
                columns: table => new
                {
                    FieldYear = table.Column<int>(nullable: false),
                    FieldNumber = table.Column<int>(nullable: false),
                    CropCode = table.Column<string>(nullable: false),
                    CropName = table.Column<string>(nullable: false),
                    CropYear = table.Column<int>(nullable: false),
                    FieldArea = table.Column<decimal>(nullable: false),
                    CarbonEstimate = table.Column<decimal>(nullable: false),
                    FieldTypeCode = table.Column<string>(nullable: false),
                    IsCropNutrientDeficiencyCodesRequired = table.Column<bool>(nullable: false)
                },
                constraints: table => { table.PrimaryKey(name: "PK_Field", x => new { x.FieldYear, x.FieldNumber }); });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table reverses Up entirely and discards all stored field rows.
            migrationBuilder.DropTable(name: "Field");
        }
    }
}
