/*
 * Moves the database schema forward by rebuilding the Activity table and adding a TeamMember
 * table, and back again on rollback. Up drops Activity and recreates it with IsTeam required and
 * defaulting to false, plus a nullable Archived column, then creates TeamMember. Down undoes both
 * steps, restoring Activity with a nullable IsTeam and no Archived column.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace GalviVan.Migrations
{
    public partial class _227_teams : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Activity is rebuilt by a drop and a create rather than altered column by column, so
            // the recreated table starts with no rows.
            migrationBuilder.DropTable(
                name: "Activity");

            // The Sqlite:Autoincrement annotation makes the SQLite provider declare Id as an
            // autoincrementing integer key.
            migrationBuilder.CreateTable(
                name: "Activity",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SystemCode = table.Column<string>(nullable: true),
                    DivisionCode = table.Column<string>(nullable: true),
                    Order = table.Column<int>(nullable: true),
                    GLCode = table.Column<string>(nullable: true),
                    Description = table.Column<string>(nullable: true),
                    IsPiecemeal = table.Column<bool>(nullable: false),
                    IsTeam = table.Column<bool>(nullable: false, defaultValue: false),
                    Category = table.Column<string>(nullable: true),
                    Archived = table.Column<bool>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Activity", x => x.Id);
                });

            // Each row records that one employee belonged to one team on one date at one location.
            migrationBuilder.CreateTable(
                name: "TeamMember",
                columns: table => new
                {
                    TeamId = table.Column<int>(nullable: false),
                    Date = table.Column<DateTime>(nullable: false),
                    Location = table.Column<int>(nullable: false),
                    EmployeeId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // With all four columns as the key, employee 7 can appear once for team 2 at
                    // location 1 on a given date, but again on another date or at another
                    // location.
                    table.PrimaryKey("PK_TeamMember", x => new { x.TeamId, x.Date, x.Location, x.EmployeeId });
                });
        }

        /// <summary>
        /// Steps run in the reverse order of Up, so TeamMember is removed before Activity is
        /// rebuilt.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "TeamMember");

            migrationBuilder.DropTable(
                name: "Activity");

            // This shape lacks Archived, so any values held in that column are lost when rolling
            // back.
            migrationBuilder.CreateTable(
                name: "Activity",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SystemCode = table.Column<string>(nullable: true),
                    DivisionCode = table.Column<string>(nullable: true),
                    Order = table.Column<int>(nullable: true),
                    GLCode = table.Column<string>(nullable: true),
                    Description = table.Column<string>(nullable: true),
                    IsPiecemeal = table.Column<bool>(nullable: false),
                    IsTeam = table.Column<bool>(nullable: true),
                    Category = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Activity", x => x.Id);
                });
        }
    }
}
