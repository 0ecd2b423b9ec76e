using HRPayroll.Infrastructure.Persistence;
using HRPayroll.Infrastructure.Persistence.Seed;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace HRPayroll.Tests.Infrastructure;

public class DatabaseStartTests
{
    [Fact]
    public async Task New_file_is_encrypted_migrated_and_seeded_once()
    {
        using var host = new TestHost();
        var header = new byte[16];
        using (var file = File.OpenRead(host.DbPath)) file.ReadExactly(header);
        Assert.NotEqual("SQLite format 3\0", System.Text.Encoding.ASCII.GetString(header));

        using (var scope = host.Provider.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<HRPayrollDbContext>();
            await DatabaseSeeder.SeedAsync(db); // a second start on the same file
            Assert.Equal(3, (await db.Database.GetAppliedMigrationsAsync()).Count());
            Assert.Equal("My Company Pte Ltd", Assert.Single(await db.Companies.ToListAsync()).Name);
            Assert.Equal(6, await db.Departments.IgnoreQueryFilters().CountAsync());
            Assert.Equal(14, await db.PublicHolidays.IgnoreQueryFilters().CountAsync(h => h.Year == 2026));
            Assert.Equal(6, await db.CompanySettings.IgnoreQueryFilters().CountAsync());
        }
    }
}
