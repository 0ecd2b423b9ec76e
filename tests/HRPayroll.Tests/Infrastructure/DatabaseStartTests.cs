/*
 * Starts the infrastructure on a database file, then checks the file on disk and the schema that
 * result. A new TestHost must leave an encrypted, fully migrated file, and a second seeding run
 * must not double its seed data. A failing pending migration must make seeding throw. A plain
 * SQLite file made beforehand must come out encrypted and migrated after AddInfrastructure and
 * SeedAsync.
 */
using HRPayroll.Infrastructure.Persistence;
using HRPayroll.Infrastructure.Persistence.Seed;
using HRPayroll.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace HRPayroll.Tests.Infrastructure;

public class DatabaseStartTests
{
    [Fact]
    public async Task New_file_is_encrypted_migrated_and_seeded_once()
    {
        using var host = new TestHost();
        // A plain SQLite file begins with the 16 bytes "SQLite format 3" plus a zero byte, so any
        // other start shows the file was written encrypted.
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

            // A pending migration that fails on the existing schema stops the start.
            await db.Database.ExecuteSqlAsync($"DELETE FROM __EFMigrationsHistory WHERE MigrationId LIKE {"%_RenameDocumentsToHrDocuments"}");
            await Assert.ThrowsAnyAsync<Exception>(() => DatabaseSeeder.SeedAsync(db));
        }
    }

    [Fact]
    public async Task Existing_plain_file_is_encrypted_and_migrated()
    {
        var folder = Directory.CreateTempSubdirectory("hrpayroll-").FullName;
        var path = Path.Combine(folder, "masshr.db");
        // Pooling is off so that disposing this connection releases the file before the
        // infrastructure opens it; setting user_version writes a real plain database.
        using (var plain = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={path};Pooling=False"))
        {
            plain.Open();
            using var cmd = plain.CreateCommand();
            cmd.CommandText = "PRAGMA user_version = 1;";
            cmd.ExecuteNonQuery();
        }

        using var provider = new ServiceCollection().AddLogging().AddInfrastructure(path).BuildServiceProvider();
        using var scope = provider.CreateScope();
        await DatabaseSeeder.SeedAsync(scope.ServiceProvider.GetRequiredService<HRPayrollDbContext>());

        Assert.NotEqual("SQLite format 3", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(path), 0, 15));
        Assert.Equal(3, (await scope.ServiceProvider.GetRequiredService<HRPayrollDbContext>().Database.GetAppliedMigrationsAsync()).Count());
    }
}
