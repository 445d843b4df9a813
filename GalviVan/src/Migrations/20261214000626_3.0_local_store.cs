/*
 * Brings the local SQLite store up to the schema the datastores read. Up first adds columns to
 * tables made by earlier migrations, then creates the new tables, and last indexes PickRecord by
 * pick time. Down undoes it in reverse groups: it drops the new tables, then removes the added
 * columns. The new tables link to one another only through plain id and Guid columns. No foreign
 * keys are declared, so the database never checks those links, and the tables can be created or
 * dropped in any order.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace GalviVan.Migrations
{
    /// <summary>
    /// Adds the tables and columns the datastores use that the earlier steps never made: blocks,
    /// rows and cells, field rows, picking records, sequences and trays, pack waste, piecework rows,
    /// tag numbers, hourly and client unit pay rates, and the newer list and employee columns.
    /// </summary>
    public partial class _30_local_store : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable text columns added to an existing table need no default. Rows already in
            // PunnetType read null here until the datastore writes a value.
            migrationBuilder.AddColumn<string>(
                name: "DivisionCode",
                table: "PunnetType",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "InnerContainerName",
                table: "PunnetType",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "OuterContainerName",
                table: "PunnetType",
                type: "TEXT",
                nullable: true);

            // A non-nullable column added to a table that already holds rows needs a default.
            // Every existing note gets LocationId 0, which matches no autoincremented location id.
            migrationBuilder.AddColumn<int>(
                name: "LocationId",
                table: "PiecemealNote",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            // Existing notes also get record type 0 here. Code that reads this column must treat 0
            // as whatever that enum value means for old rows.
            migrationBuilder.AddColumn<int>(
                name: "PieceworkRecordType",
                table: "PiecemealNote",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            // On the packing tables LocationId is nullable. Old punnets and trays keep null rather
            // than a made-up 0, unlike PiecemealNote above.
            migrationBuilder.AddColumn<int>(
                name: "LocationId",
                table: "PackingPunnet",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "LocationId",
                table: "PackedTray",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CostCentreCode",
                table: "Location",
                type: "TEXT",
                nullable: true);

            // SQLite has no boolean type, so the bool is stored as INTEGER 0 or 1. The default of
            // false leaves every existing location unarchived.
            migrationBuilder.AddColumn<bool>(
                name: "IsArchived",
                table: "Location",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<string>(
                name: "OrgCode",
                table: "Location",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Region",
                table: "Location",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "State",
                table: "Location",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Timezone",
                table: "Location",
                type: "TEXT",
                nullable: true);

            // Existing fruit sizes start unarchived through the same 0/1 default as
            // Location.IsArchived.
            migrationBuilder.AddColumn<bool>(
                name: "IsArchived",
                table: "FruitSize",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            // A long held as SQLite INTEGER (64-bit). It is nullable, so employees stored before
            // this step have no worker id.
            migrationBuilder.AddColumn<long>(
                name: "WorkerId",
                table: "Employee",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CostCentreCode",
                table: "Division",
                type: "TEXT",
                nullable: true);

            // Blocks carry a validity range. EffectiveDate is required and ExpiryDate may be null,
            // so a row can have no end. DateTime and Guid values are stored as TEXT and float as
            // REAL.
            migrationBuilder.CreateTable(
                name: "Block",
                columns: table => new
                {
                    BlockId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    FieldNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    EffectiveDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ExpiryDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    LocationId = table.Column<int>(type: "INTEGER", nullable: false),
                    CultivarGuid = table.Column<Guid>(type: "TEXT", nullable: false),
                    PlantCount = table.Column<int>(type: "INTEGER", nullable: true),
                    PlantedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    GrowerId = table.Column<Guid>(type: "TEXT", nullable: true),
                    Area = table.Column<float>(type: "REAL", nullable: true)
                },
                constraints: table =>
                {
                    // The Autoincrement annotation makes SQLite hand out BlockId values that are
                    // never reused, even after rows are deleted.
                    table.PrimaryKey("PK_Block", x => x.BlockId);
                });

            // A cell belongs to a row only through its RowId value, and a row belongs to a block
            // only through BlockId. Nothing in the schema enforces that hierarchy.
            migrationBuilder.CreateTable(
                name: "BlockCell",
                columns: table => new
                {
                    CellId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    RowId = table.Column<int>(type: "INTEGER", nullable: false),
                    CellNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    CellName = table.Column<string>(type: "TEXT", nullable: true),
                    EffectiveDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ExpiryDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CultivarGuid = table.Column<Guid>(type: "TEXT", nullable: true),
                    LengthM = table.Column<int>(type: "INTEGER", nullable: false),
                    PlantCount = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // Cell ids come from their own autoincrement sequence, separate from the ids
                    // of rows and blocks.
                    table.PrimaryKey("PK_BlockCell", x => x.CellId);
                });

            // CultivarGuid is nullable here and in BlockCell, but required on Block. A row or cell
            // can leave it unset while its block always has one.
            migrationBuilder.CreateTable(
                name: "BlockRow",
                columns: table => new
                {
                    RowId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    BlockId = table.Column<int>(type: "INTEGER", nullable: false),
                    RowNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    RowName = table.Column<string>(type: "TEXT", nullable: true),
                    EffectiveDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ExpiryDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CultivarGuid = table.Column<Guid>(type: "TEXT", nullable: true),
                    Bay = table.Column<string>(type: "TEXT", nullable: true),
                    LengthM = table.Column<int>(type: "INTEGER", nullable: false),
                    PlantCount = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BlockRow", x => x.RowId);
                });

            // Client pay rates have no surrogate id. All five text and int key columns are
            // required, so each combination can hold at most one rate. Inserting the same
            // location, division, unit, activity and session twice fails with a key violation.
            migrationBuilder.CreateTable(
                name: "ClientUnitPayRate",
                columns: table => new
                {
                    LocationId = table.Column<int>(type: "INTEGER", nullable: false),
                    DivisionCode = table.Column<string>(type: "TEXT", nullable: false),
                    UnitName = table.Column<string>(type: "TEXT", nullable: false),
                    ActivityId = table.Column<int>(type: "INTEGER", nullable: false),
                    SessionTitle = table.Column<string>(type: "TEXT", nullable: false),
                    Rate = table.Column<double>(type: "REAL", nullable: false),
                    PayBy = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key also gives SQLite an index led by LocationId. Lookups by
                    // location, or by location and division, can use it.
                    table.PrimaryKey("PK_ClientUnitPayRate", x => new { x.LocationId, x.DivisionCode, x.UnitName, x.ActivityId, x.SessionTitle });
                });

            // One hourly rate per employee, keyed by the employee id.
            migrationBuilder.CreateTable(
                name: "EmployeeHourlyPayRate",
                columns: table => new
                {
                    EmployeeId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    PayRateHourly = table.Column<double>(type: "REAL", nullable: false)
                },
                constraints: table =>
                {
                    // Because EmployeeId is marked autoincrement, an insert that leaves the key
                    // unset gets a generated value instead of failing.
                    table.PrimaryKey("PK_EmployeeHourlyPayRate", x => x.EmployeeId);
                });

            // Field rows are identified by field and row number together. For example, field 3 row
            // 12 can exist once, with a single Length.
            migrationBuilder.CreateTable(
                name: "FieldRow",
                columns: table => new
                {
                    FieldNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    RowNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    Length = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FieldRow", x => new { x.FieldNumber, x.RowNumber });
                });

            // Pack waste rows are keyed by a Guid. The integer PackWasteId is nullable, so a row
            // can be stored and found before any integer id is set.
            migrationBuilder.CreateTable(
                name: "PackWaste",
                columns: table => new
                {
                    PackWasteGuid = table.Column<Guid>(type: "TEXT", nullable: false),
                    PackWasteId = table.Column<int>(type: "INTEGER", nullable: true),
                    EmployeeId = table.Column<int>(type: "INTEGER", nullable: false),
                    WeighedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    StationName = table.Column<string>(type: "TEXT", nullable: true),
                    ContainerCount = table.Column<int>(type: "INTEGER", nullable: false),
                    NetWeight = table.Column<float>(type: "REAL", nullable: false),
                    EmptyWeight = table.Column<float>(type: "REAL", nullable: false),
                    DivisionCode = table.Column<string>(type: "TEXT", nullable: true),
                    LocationId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Unlike PickRecord, the weighing time here is a DateTime stored as TEXT, not
                    // a long.
                    table.PrimaryKey("PK_PackWaste", x => x.PackWasteGuid);
                });

            // A pick record always names a block, and may name a row and a cell. The fill factor
            // is stored as a numerator and a denominator rather than a float, so a fraction such
            // as 3/4 keeps its exact value.
            migrationBuilder.CreateTable(
                name: "PickRecord",
                columns: table => new
                {
                    PickRecordGuid = table.Column<Guid>(type: "TEXT", nullable: false),
                    PickRecordId = table.Column<int>(type: "INTEGER", nullable: true),
                    EmployeeId = table.Column<int>(type: "INTEGER", nullable: false),
                    PickedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UnitId = table.Column<int>(type: "INTEGER", nullable: false),
                    FillFactorNumerator = table.Column<int>(type: "INTEGER", nullable: false),
                    FillFactorDenominator = table.Column<int>(type: "INTEGER", nullable: false),
                    NetWeight = table.Column<float>(type: "REAL", nullable: false),
                    EmptyWeight = table.Column<float>(type: "REAL", nullable: false),
                    ContainerCount = table.Column<int>(type: "INTEGER", nullable: false),
                    BlockId = table.Column<int>(type: "INTEGER", nullable: false),
                    RowId = table.Column<int>(type: "INTEGER", nullable: true),
                    CellId = table.Column<int>(type: "INTEGER", nullable: true),
                    StationName = table.Column<string>(type: "TEXT", nullable: true),
                    Cage = table.Column<int>(type: "INTEGER", nullable: true),
                    PayslipId = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // PickedAt is a long INTEGER rather than TEXT, so time comparisons and the
                    // index below work on plain numbers.
                    table.PrimaryKey("PK_PickRecord", x => x.PickRecordGuid);
                });

            // Sequences hang off a pick record through the required PickRecordGuid. EmployeeId and
            // PickedAt are copied onto the row rather than joined in.
            migrationBuilder.CreateTable(
                name: "PickSequence",
                columns: table => new
                {
                    PickSequenceGuid = table.Column<Guid>(type: "TEXT", nullable: false),
                    PickSequenceId = table.Column<int>(type: "INTEGER", nullable: true),
                    PickRecordGuid = table.Column<Guid>(type: "TEXT", nullable: false),
                    EmployeeId = table.Column<int>(type: "INTEGER", nullable: false),
                    PickedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    SequenceNumber = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PickSequence", x => x.PickSequenceGuid);
                });

            // Trays link to their pick record by Guid in the same way, and each carries its own
            // empty weight.
            migrationBuilder.CreateTable(
                name: "PickTray",
                columns: table => new
                {
                    PickTrayGuid = table.Column<Guid>(type: "TEXT", nullable: false),
                    PickTrayId = table.Column<int>(type: "INTEGER", nullable: true),
                    PickRecordGuid = table.Column<Guid>(type: "TEXT", nullable: false),
                    EmployeeId = table.Column<int>(type: "INTEGER", nullable: false),
                    PickedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    TrayNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    EmptyWeight = table.Column<float>(type: "REAL", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PickTray", x => x.PickTrayGuid);
                });

            // Piecework rows have no id of their own. The key lets one piecework record hold a
            // given field row at most once, with Completed as a REAL amount.
            migrationBuilder.CreateTable(
                name: "PieceworkRow",
                columns: table => new
                {
                    PieceworkRecordId = table.Column<int>(type: "INTEGER", nullable: false),
                    FieldNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    RowNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    Completed = table.Column<float>(type: "REAL", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PieceworkRow", x => new { x.PieceworkRecordId, x.FieldNumber, x.RowNumber });
                });

            // There is no unique index on Number, EmployeeId or Region, so the same tag number can
            // be stored more than once.
            migrationBuilder.CreateTable(
                name: "TagNumber",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Number = table.Column<int>(type: "INTEGER", nullable: false),
                    EmployeeId = table.Column<int>(type: "INTEGER", nullable: false),
                    Region = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TagNumber", x => x.Id);
                });

            // A non-unique index on pick time, for queries that select pick records by a time
            // range.
            migrationBuilder.CreateIndex(
                name: "IX_PickRecord_PickedAt",
                table: "PickRecord",
                column: "PickedAt");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping PickRecord also removes IX_PickRecord_PickedAt, because SQLite deletes a
            // table's indexes along with it. Down therefore has no separate DropIndex.
            migrationBuilder.DropTable(
                name: "Block");

            migrationBuilder.DropTable(
                name: "BlockCell");

            migrationBuilder.DropTable(
                name: "BlockRow");

            migrationBuilder.DropTable(
                name: "ClientUnitPayRate");

            migrationBuilder.DropTable(
                name: "EmployeeHourlyPayRate");

            migrationBuilder.DropTable(
                name: "FieldRow");

            migrationBuilder.DropTable(
                name: "PackWaste");

            migrationBuilder.DropTable(
                name: "PickRecord");

            migrationBuilder.DropTable(
                name: "PickSequence");

            migrationBuilder.DropTable(
                name: "PickTray");

            migrationBuilder.DropTable(
                name: "PieceworkRow");

            migrationBuilder.DropTable(
                name: "TagNumber");

            // With the new tables gone, the added columns are removed. On SQLite, EF Core carries
            // out a column drop by rebuilding the table, so each call copies that table's rows.
            migrationBuilder.DropColumn(
                name: "DivisionCode",
                table: "PunnetType");

            migrationBuilder.DropColumn(
                name: "InnerContainerName",
                table: "PunnetType");

            migrationBuilder.DropColumn(
                name: "OuterContainerName",
                table: "PunnetType");

            migrationBuilder.DropColumn(
                name: "LocationId",
                table: "PiecemealNote");

            migrationBuilder.DropColumn(
                name: "PieceworkRecordType",
                table: "PiecemealNote");

            migrationBuilder.DropColumn(
                name: "LocationId",
                table: "PackingPunnet");

            migrationBuilder.DropColumn(
                name: "LocationId",
                table: "PackedTray");

            migrationBuilder.DropColumn(
                name: "CostCentreCode",
                table: "Location");

            // The archived flag and its defaulted values are lost when this runs. Re-applying Up
            // resets every location to false.
            migrationBuilder.DropColumn(
                name: "IsArchived",
                table: "Location");

            migrationBuilder.DropColumn(
                name: "OrgCode",
                table: "Location");

            migrationBuilder.DropColumn(
                name: "Region",
                table: "Location");

            migrationBuilder.DropColumn(
                name: "State",
                table: "Location");

            migrationBuilder.DropColumn(
                name: "Timezone",
                table: "Location");

            migrationBuilder.DropColumn(
                name: "IsArchived",
                table: "FruitSize");

            // Dropping WorkerId discards every worker id stored since Up.
            migrationBuilder.DropColumn(
                name: "WorkerId",
                table: "Employee");

            // This is the last column added in Up. After it, the schema matches the one before
            // this migration.
            migrationBuilder.DropColumn(
                name: "CostCentreCode",
                table: "Division");
        }
    }
}
