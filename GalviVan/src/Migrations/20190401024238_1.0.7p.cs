/*
 * Rebuilds the PiecemealRecord table by copying its rows into a temporary backup table, dropping
 * the table, recreating it with the new column layout, copying the rows back and dropping the
 * backup. Up adds nullable StartTime and FinishTime columns and makes LunchTime a nullable float.
 * Down restores the earlier layout. Rows keep their RecordId values in both directions because the
 * id is copied explicitly instead of being regenerated by autoincrement.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviVan.Migrations
{
    public partial class _107p : Migration
    {
        #pragma warning disable RCS1067
        #pragma warning disable RCS1079
        #pragma warning disable RCS1182

        protected override void Up(MigrationBuilder migrationBuilder)
        {

            // The backup table has no foreign key, so copying rows into it does not depend on the
            // PiecemealNote table.
            migrationBuilder.CreateTable(name: "PiecemealRecordBackup", columns: table => new
            {
                RecordId = table.Column<int>(nullable: false),
                BatchId = table.Column<Guid>(nullable: false),
                EmployeeId = table.Column<int>(nullable: false),
                Quantity = table.Column<decimal>(nullable: false),
                LunchTime = table.Column<decimal>(nullable: false)
              },constraints: table =>
              {
                  table.PrimaryKey("PK_PiecemealRecord", x => x.RecordId);
              });
            // The copy must run before the drop below, or the existing rows would be lost.
            migrationBuilder.Sql(@" 
                    Insert into PiecemealRecordBackup(RecordId,BatchId,EmployeeId,Quantity,LunchTime)
                    Select RecordId,BatchId,EmployeeId,Quantity,LunchTime From PiecemealRecord
                ");
            migrationBuilder.DropTable(name: "PiecemealRecord");

            // The recreated table keeps the same name, key and foreign key, so code that reads it
            // by name still finds it.
            migrationBuilder.CreateTable(name: "PiecemealRecord", columns: table => new
            {
                RecordId = table.Column<int>(nullable: false)
                    .Annotation("Sqlite:Autoincrement", true),
                BatchId = table.Column<Guid>(nullable: false),
                EmployeeId = table.Column<int>(nullable: false),
                Quantity = table.Column<decimal>(nullable: false),
                LunchTime = table.Column<float>(nullable: true),
                StartTime = table.Column<DateTimeOffset>(nullable: true),
                FinishTime = table.Column<DateTimeOffset>(nullable: true)
              },constraints: table =>
              {
                  table.PrimaryKey("PK_PiecemealRecord", x => x.RecordId);
                  // Because of the cascade, deleting a PiecemealNote row deletes every record with
                  // that BatchId.
                  table.ForeignKey(
                      name: "FK_PiecemealRecord_PiecemealNote_BatchId",
                      column: x => x.BatchId,
                      principalTable: "PiecemealNote",
                      principalColumn: "BatchId",
                      onDelete: ReferentialAction.Cascade);
              });
            // Existing rows get null for StartTime and FinishTime, since the old table had no such
            // data.
            migrationBuilder.Sql(@"
                    Insert Into PiecemealRecord(RecordId,BatchId,EmployeeId,Quantity,LunchTime,StartTime,FinishTime)
                    Select RecordId,BatchId,EmployeeId,Quantity,LunchTime,null,null From PiecemealRecordBackup
                ");

            // The backup is removed only after the rows have been copied back.
            migrationBuilder.DropTable(name: "PiecemealRecordBackup");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // LunchTime is nullable here so that rows written after Up with no LunchTime can still
            // be copied.
            migrationBuilder.CreateTable(name: "PiecemealRecordBackup", columns: table => new
            {
                RecordId = table.Column<int>(nullable: false),
                BatchId = table.Column<Guid>(nullable: false),
                EmployeeId = table.Column<int>(nullable: false),
                Quantity = table.Column<decimal>(nullable: false),
                LunchTime = table.Column<decimal>(nullable: true)
            },constraints: table =>
            {
                table.PrimaryKey("PK_PiecemealRecord", x => x.RecordId);
            });
            migrationBuilder.Sql(@" 
                    Insert into PiecemealRecordBackup(RecordId,BatchId,EmployeeId,Quantity,LunchTime)
                    Select RecordId,BatchId,EmployeeId,Quantity,LunchTime From PiecemealRecord
                ");
            // Dropping the table discards StartTime and FinishTime, because the backup does not
            // keep them.
            migrationBuilder.DropTable(name: "PiecemealRecord");

            migrationBuilder.CreateTable(name: "PiecemealRecord", columns: table => new
            {
                RecordId = table.Column<int>(nullable: false)
                    .Annotation("Sqlite:Autoincrement", true),
                BatchId = table.Column<Guid>(nullable: false),
                EmployeeId = table.Column<int>(nullable: false),
                Quantity = table.Column<decimal>(nullable: false),
                LunchTime = table.Column<decimal>(nullable: false)
              },constraints: table =>
              {
                  table.PrimaryKey("PK_PiecemealRecord", x => x.RecordId);
                  table.ForeignKey(
                      name: "FK_PiecemealRecord_PiecemealNote_BatchId",
                      column: x => x.BatchId,
                      principalTable: "PiecemealNote",
                      principalColumn: "BatchId",
                      onDelete: ReferentialAction.Cascade);
              });
            // IfNull turns a missing LunchTime into 0 to satisfy the non-null column. For example,
            // a row with null LunchTime returns as 0, while a row with 0.5 keeps 0.5.
            migrationBuilder.Sql(@"
                    Insert Into PiecemealRecord(RecordId,BatchId,EmployeeId,Quantity,LunchTime)
                    Select RecordId,BatchId,EmployeeId,Quantity,IfNull(LunchTime,0) From PiecemealRecordBackup
                ");

            // The backup is dropped last, after the restored rows are in place.
            migrationBuilder.DropTable(name: "PiecemealRecordBackup");
        }
    }
}
