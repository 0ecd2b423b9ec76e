/*
 * Renames the Documents table to HrDocuments when the migration is applied, and back when it is
 * reverted; only the table name changes, so the stored rows carry over.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace HRPayroll.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(HRPayrollDbContext))]
    [Migration("20260302090000_RenameDocumentsToHrDocuments")]
    public class RenameDocumentsToHrDocuments : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Needs Documents to exist and HrDocuments not to, or the rename fails.
            migrationBuilder.RenameTable(
                name: "Documents",
                newName: "HrDocuments");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverses Up exactly, restoring the earlier table name.
            migrationBuilder.RenameTable(
                name: "HrDocuments",
                newName: "Documents");
        }
    }
}
