using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace HRPayroll.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(HRPayrollDbContext))]
    [Migration("20260301090000_DropRoleFromUserCompanies")]
    public class DropRoleFromUserCompanies : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored role value; Down cannot recover them.
            // SQLite drops it in place: EF's DropColumn would rebuild the table from a target
            // model, which this migration does not carry.
            migrationBuilder.Sql(@"ALTER TABLE ""UserCompanies"" DROP COLUMN ""Role"";");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rollback gives every existing row "Employee", since the column is non-nullable and
            // earlier roles are lost.
            migrationBuilder.AddColumn<string>(
                name: "Role",
                table: "UserCompanies",
                type: "TEXT",
                maxLength: 20,
                nullable: false,
                defaultValue: "Employee");
        }
    }
}
