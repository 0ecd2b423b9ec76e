using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace HRPayroll.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(HRPayrollDbContext))]
    [Migration("20260227054712_InitialCreate")]
    public partial class InitialCreate : Migration
    {
    }
}
