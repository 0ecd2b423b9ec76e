using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace HRPayroll.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public class DropRoleFromUserCompanies : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored role value; Down cannot recover them.
            migrationBuilder.DropColumn(
                name: "Role",
                table: "UserCompanies");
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
