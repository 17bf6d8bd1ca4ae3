/*
 * Creates the ServiceRegistrations table that DiscoveryDatabaseContext maps. ApplyMigrations runs
 * Up once on a database that has not yet recorded this migration, and Down drops the table along
 * with every registration in it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Evvovik.Discovery.Sql.Migrations
{
    /// <summary>
    /// Creates the table of the registered services.
    /// </summary>
    [DbContext(typeof(DiscoveryDatabaseContext))]
    [Migration("20170101000000_InitialCreate")]
    public class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only Id is non-nullable, and Sqlite:Autoincrement makes SQLite never reuse the id of
            // a deleted row. The other columns are nullable text, matching the string properties.
            migrationBuilder.CreateTable(
                name: "ServiceRegistrations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false).Annotation("Sqlite:Autoincrement", true),
                    ServiceName = table.Column<string>(type: "TEXT", nullable: true),
                    HardwareFingerprint = table.Column<string>(type: "TEXT", nullable: true),
                    Url = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_ServiceRegistrations", x => x.Id));
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder) => migrationBuilder.DropTable(name: "ServiceRegistrations");
    }
}
