using HRPayroll.Domain.Entities;
using HRPayroll.Shared.Constants;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace HRPayroll.Infrastructure.Persistence.Seed;

public static class DatabaseSeeder
{
    public static async Task SeedAsync(HRPayrollDbContext context)
    {
        // ── Bootstrap the database ──────────────────────────────────────
        // Three paths:
        //   (a) Existing DB without tables → MigrateAsync builds the schema.
        //   (b) Existing DB with tables → EnsureCreated when no migration history
        //       is recorded, otherwise MigrateAsync; a failure stops the start.
        //   (c) No DB yet → MigrateAsync creates it.
        var dbCreator = context.Database.GetService<Microsoft.EntityFrameworkCore.Storage.IRelationalDatabaseCreator>();
        bool dbExists = await dbCreator.ExistsAsync();
        bool hasTables = dbExists && await dbCreator.HasTablesAsync();

        if (dbExists && !hasTables)
        {
            // (a) empty database — let MigrateAsync build the schema
            await context.Database.MigrateAsync();
        }
        else if (await dbCreator.ExistsAsync())
        {
            // (b) existing database with tables
            try
            {
                // A schema with tables but no migration history is left as it stands;
                // EnsureCreated adds nothing to a database that already has tables.
                if (!(await context.Database.GetAppliedMigrationsAsync()).Any())
                {
                    await context.Database.EnsureCreatedAsync();
                }
                else
                {
                    await context.Database.MigrateAsync();
                }
            }
            catch
            {
                // A failed migration is not hidden: EnsureCreated would add nothing to a database
                // with tables, and the program would run on a schema it could not bring up to date.
                throw;
            }
        }
        else
        {
            // (c) brand new — MigrateAsync creates the database
            await context.Database.MigrateAsync();
        }

        // Ensure default company exists
        var company = await context.Companies.IgnoreQueryFilters().FirstOrDefaultAsync();
        // Query filters are ignored so a company hidden by the current filter is still found and
        // no second default is created.
        if (company == null)
        {
            company = new Company { Name = "My Company Pte Ltd" };
            context.Companies.Add(company);
            await context.SaveChangesAsync();
        }

        // Seed default company settings
        if (!await context.CompanySettings.IgnoreQueryFilters().AnyAsync())
        {
            // These defaults are added only when the table holds no settings at all, for any
            // company.
            var defaultSettings = new List<CompanySetting>
            {
                new() { Key = "OrdinaryWageCeiling", Value = "7400", CompanyId = company.Id },
                new() { Key = "AnnualWageCeiling", Value = "102000", CompanyId = company.Id },
                new() { Key = "PayslipOutputFolder", Value = "", CompanyId = company.Id }
            };
            context.CompanySettings.AddRange(defaultSettings);
        }

        // Backfill new setting keys for existing databases (can't rely on the empty-table check above)
        if (!await context.CompanySettings.IgnoreQueryFilters()
                .AnyAsync(s => s.Key == "Cpf:SubmissionNumber" && s.CompanyId == company.Id))
        {
            // Each backfilled key is checked per company, so reruns add it at most once.
            context.CompanySettings.Add(new CompanySetting
            {
                Key = "Cpf:SubmissionNumber",
                Value = "",
                CompanyId = company.Id
            });
        }

        if (!await context.CompanySettings.IgnoreQueryFilters()
                .AnyAsync(s => s.Key == "Payslip:PasswordFormat" && s.CompanyId == company.Id))
        {
            context.CompanySettings.Add(new CompanySetting
            {
                Key = "Payslip:PasswordFormat",
                Value = "nric4_dob",
                CompanyId = company.Id
            });
        }

        if (!await context.CompanySettings.IgnoreQueryFilters()
                .AnyAsync(s => s.Key == "Payroll:DefaultOtMultiplier" && s.CompanyId == company.Id))
        {
            context.CompanySettings.Add(new CompanySetting
            {
                Key = "Payroll:DefaultOtMultiplier",
                Value = "1.5",
                CompanyId = company.Id
            });
        }

        // Seed departments
        if (!await context.Departments.IgnoreQueryFilters().AnyAsync())
        {
            var departments = new List<Department>
            {
                new() { Name = "General", Code = "GEN", IsActive = true, CompanyId = company.Id },
                new() { Name = "Human Resources", Code = "HR", IsActive = true, CompanyId = company.Id },
                new() { Name = "Finance", Code = "FIN", IsActive = true, CompanyId = company.Id },
                new() { Name = "Engineering", Code = "ENG", IsActive = true, CompanyId = company.Id },
                new() { Name = "Sales", Code = "SAL", IsActive = true, CompanyId = company.Id },
                new() { Name = "Operations", Code = "OPS", IsActive = true, CompanyId = company.Id }
            };
            context.Departments.AddRange(departments);
        }

        // Seed Singapore public holidays (2026)
        if (!await context.PublicHolidays.IgnoreQueryFilters().AnyAsync())
        {
            // Holidays are seeded for 2026 only, and only when the table is empty; other years are
            // not added here.
            var holidays = SgPublicHolidays.GetHolidays(2026)
                .Select(h => new PublicHoliday
                {
                    Name = h.Name,
                    Date = h.Date,
                    Year = 2026,
                    IsRecurring = false,
                    Remarks = null,
                    CompanyId = company.Id
                })
                .ToList();
            context.PublicHolidays.AddRange(holidays);
        }

        // One save commits the settings, departments and holidays added above; the company was
        // saved earlier so its Id was already set for these rows.
        await context.SaveChangesAsync();

        // Backfill cross-app integration queue table on existing databases. Idempotent.
        await EnsureIntegrationEventsTableAsync(context);

        // Ensure first user has a UserCompany record
        var firstUser = await context.Users.FirstOrDefaultAsync();
        // With no users yet, nothing is linked; the link is made on a later start.
        if (firstUser != null)
        {
            var existingUserCompany = await context.UserCompanies
                .AnyAsync(uc => uc.UserId == firstUser.Id && uc.CompanyId == company.Id);

            if (!existingUserCompany)
            {
                context.UserCompanies.Add(new UserCompany
                {
                    UserId = firstUser.Id,
                    CompanyId = company.Id,
                    IsDefault = true
                });
                // The link is marked default only when it is created; an existing link keeps its
                // flag.
                await context.SaveChangesAsync();
            }
        }
    }

    /// <summary>
    /// Creates <c>_IntegrationEvents</c> table and its index if missing.
    /// </summary>
    private static async Task EnsureIntegrationEventsTableAsync(HRPayrollDbContext context)
    {
        // IF NOT EXISTS makes this safe to repeat on every start. The doubled braces in the
        // default become the text {} after formatting.
        await context.Database.ExecuteSqlRawAsync(@"CREATE TABLE IF NOT EXISTS ""_IntegrationEvents"" (
    ""Id""            INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    ""CompanyId""     INTEGER NOT NULL DEFAULT 0,
    ""EventType""     TEXT    NOT NULL DEFAULT '',
    ""SourceApp""     TEXT    NOT NULL DEFAULT '',
    ""TargetApp""     TEXT    NOT NULL DEFAULT '',
    ""Payload""       TEXT    NOT NULL DEFAULT '{{}}',
    ""Status""        TEXT    NOT NULL DEFAULT 'Pending',
    ""ErrorMessage""  TEXT    NULL,
    ""RetryCount""    INTEGER NOT NULL DEFAULT 0,
    ""CreatedAt""     TEXT    NOT NULL DEFAULT '0001-01-01 00:00:00',
    ""ProcessedAt""   TEXT    NULL,
    ""CorrelationId"" TEXT    NULL
);");
        // Index on TargetApp then Status serves lookups by target and status.
        await context.Database.ExecuteSqlRawAsync(@"CREATE INDEX IF NOT EXISTS ""IX__IntegrationEvents_TargetApp_Status""
    ON ""_IntegrationEvents"" (""TargetApp"", ""Status"");");
    }
}
