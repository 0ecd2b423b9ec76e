/*
 * Builds a dependency container the way a program does, points it at a new SQLite file in a
 * temporary folder, and seeds it once in its own scope. Tests then sign in through the real
 * authentication service and add employees directly through the database context. Dispose releases
 * the provider and the pooled connections, in that order, before removing the folder.
 */
using HRPayroll.Application;
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Application.Services;
using HRPayroll.Domain.Entities;
using HRPayroll.Domain.Enums;
using HRPayroll.Infrastructure;
using HRPayroll.Infrastructure.Persistence;
using HRPayroll.Infrastructure.Persistence.Seed;
using HRPayroll.Infrastructure.Services;
using Microsoft.Extensions.DependencyInjection;

namespace HRPayroll.Tests;

/// <summary>
/// The container as a program builds it (AddApplication, AddInfrastructure, the shared session
/// store), on a new database file in a temporary folder, seeded as at start.
/// </summary>
public sealed class TestHost : IDisposable
{
    /// <summary>
    /// Each host gets its own folder, so tests running in parallel never share a database or a
    /// session file.
    /// </summary>
    public string Folder { get; } = Directory.CreateTempSubdirectory("hrpayroll-").FullName;
    public string DbPath => Path.Combine(Folder, "masshr.db");
    public ServiceProvider Provider { get; }

    public TestHost(Action<IServiceCollection>? configure = null)
    {
        var services = new ServiceCollection().AddLogging();
        // The session store is a single instance writing into the same temporary folder, so it is
        // removed with everything else.
        services.AddSingleton<ISessionStore>(new SessionStore(Path.Combine(Folder, "session.json")));
        services.AddApplication().AddInfrastructure(DbPath, "desktop");
        configure?.Invoke(services);
        Provider = services.BuildServiceProvider();
        using var scope = Provider.CreateScope();
        DatabaseSeeder.SeedAsync(scope.ServiceProvider.GetRequiredService<HRPayrollDbContext>()).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Every call resolves from a fresh scope, so scoped services such as the database context are
    /// not shared between two calls.
    /// </summary>
    public T Get<T>() where T : notnull => Provider.CreateScope().ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Registers the first user, who is signed in as Admin of the seeded company.
    /// </summary>
    public async Task<HostedUser> SignInAsync()
    {
        // Registration is trusted to succeed and to return at least one company; if it does not,
        // the dereferences here throw instead of returning a user.
        var result = await Get<IAuthenticationService>().RegisterAsync("admin@example.com", "91234567", "1234", "Admin");
        return new HostedUser(result.Value.User!.Id, result.Value.Companies![0].Id);
    }

    public async Task<Employee> AddEmployeeAsync(string code, decimal basic, Action<Employee>? change = null)
    {
        using var scope = Provider.CreateScope();
        // The scope is disposed after the save, so the returned Employee is no longer tracked by
        // any live context.
        return await AddEmployeeAsync(scope.ServiceProvider.GetRequiredService<HRPayrollDbContext>(), code, basic, change);
    }

    public static async Task<Employee> AddEmployeeAsync(HRPayrollDbContext db, string code, decimal basic, Action<Employee>? change = null)
    {
        var employee = new Employee
        {
            EmployeeCode = code, FullName = $"Employee {code}", Nric = "S1234567A", IdDocumentType = IdDocumentType.NricFin,
            DateOfBirth = new DateTime(1990, 3, 15), DateJoined = new DateTime(2024, 1, 1), Designation = "Engineer",
            Nationality = Nationality.Citizen, Race = Race.Chinese, SelfHelpGroup = SelfHelpGroup.CDAC,
            BankName = "DBS", AccountNumber = "1234567890", Email = $"{code}@example.com",
        };
        // One basic salary component for the given amount, effective from the join date, is the
        // minimum needed for a payroll run to pay this employee.
        employee.SalaryComponents.Add(new SalaryComponent { ComponentType = PayComponentType.BasicSalary, ComponentName = "Basic", Amount = basic, EffectiveFrom = new DateTime(2024, 1, 1) });
        // Runs after the salary component is added and before the save, so a caller can override
        // any field or add more components.
        change?.Invoke(employee);
        db.Employees.Add(employee);
        await db.SaveChangesAsync();
        return employee;
    }

    public void Dispose()
    {
        Provider.Dispose();
        // Clearing the pools closes the SQLite connections still held open on the file; the folder
        // can be deleted only after that.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(Folder, true);
    }
}

public record HostedUser(int UserId, int CompanyId);
