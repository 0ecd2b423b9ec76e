/*
 * Covers notification listing and state changes, employee repository lookups and code generation,
 * the separation of rows between companies, and the file logger. Each database test signs in on a
 * fresh TestHost. It seeds rows either through a DbContext scope or the host's AddEmployeeAsync
 * helper, then reads them back through the services. The logging test needs no host: it builds a
 * LoggerFactory around FileLoggerProvider in a temporary folder and reads the file once the
 * factory's using block has ended.
 */
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Domain.Entities;
using HRPayroll.Infrastructure.Persistence;
using HRPayroll.Infrastructure.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace HRPayroll.Tests.Infrastructure;

/// <summary>
/// Jobs 19, 22 and 24: notifications, employee lookups and the file log.
/// </summary>
public class LookupTests
{
    [Fact]
    public async Task Notifications_are_listed_read_and_dismissed()
    {
        using var host = new TestHost();
        await host.SignInAsync();
        using (var scope = host.Provider.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<HRPayrollDbContext>();
            db.Notifications.AddRange(
                new Notification { Title = "Old", Message = "m", Category = "Payroll", CreatedAt = new DateTime(2026, 1, 1) },
                new Notification { Title = "New", Message = "m", Category = "Leave", CreatedAt = new DateTime(2026, 2, 1) });
            await db.SaveChangesAsync();
        }
        var notifications = host.Get<INotificationService>();
        var active = await notifications.GetActiveNotificationsAsync();
        // Active notifications come back newest first by CreatedAt.
        Assert.Equal(["New", "Old"], active.Select(n => n.Title));

        await notifications.MarkAsReadAsync(active[0].Id);
        await host.Get<INotificationService>().DismissAsync(active[1].Id);
        // Dismissing an id that does not exist completes without throwing.
        await host.Get<INotificationService>().DismissAsync(999);
        // Only the dismissed notification leaves the active list; the one marked read stays, with
        // IsRead set.
        var left = Assert.Single(await host.Get<INotificationService>().GetActiveNotificationsAsync());
        Assert.True(left.IsRead);
    }

    [Fact]
    public async Task Employees_are_found_by_code_nric_department_and_details()
    {
        using var host = new TestHost();
        await host.SignInAsync();
        var repo = host.Get<IEmployeeRepository>();
        // With no employees stored, the first code is EMP001.
        Assert.Equal("EMP001", await repo.GenerateNextEmployeeCodeAsync());

        int departmentId;
        using (var scope = host.Provider.CreateScope())
            departmentId = (await scope.ServiceProvider.GetRequiredService<HRPayrollDbContext>().Departments.FirstAsync(d => d.Code == "ENG")).Id;
        await host.AddEmployeeAsync("EMP041", 3000m, e => { e.Nric = "S7654321B"; e.DepartmentId = departmentId; });
        var other = await host.AddEmployeeAsync("EMP009", 3000m, e => e.SalaryComponents.Add(new SalaryComponent { ComponentName = "Old", Amount = 1, EffectiveFrom = new DateTime(2020, 1, 1), EffectiveTo = new DateTime(2020, 12, 31) }));

        repo = host.Get<IEmployeeRepository>();
        // The next code follows the highest number in use, not the count: with only EMP041 and
        // EMP009 stored, it is EMP042.
        Assert.Equal("EMP042", await repo.GenerateNextEmployeeCodeAsync());
        Assert.Equal("Employee EMP041", (await repo.GetByCodeAsync("EMP041"))!.FullName);
        Assert.Equal("EMP041", (await repo.GetByNricAsync("S7654321B"))!.EmployeeCode);
        Assert.Null(await repo.GetByCodeAsync("EMP999"));
        Assert.Equal("Engineering", Assert.Single(await repo.GetByDepartmentAsync(departmentId)).Department!.Name);
        // The component that ended in 2020 is not returned, leaving only Basic, which the helper's
        // employee carries.
        Assert.Equal("Basic", Assert.Single((await repo.GetWithDetailsAsync(other.Id))!.SalaryComponents).ComponentName);

        await host.AddEmployeeAsync("EMP999", 3000m);
        await host.AddEmployeeAsync("EMP1000", 3000m);
        // Codes compare by number, not as strings: after EMP999 and EMP1000 the next is EMP1001,
        // where a string maximum would pick EMP999.
        Assert.Equal("EMP1001", await host.Get<IEmployeeRepository>().GenerateNextEmployeeCodeAsync());
    }

    [Fact]
    public async Task Another_company_sees_none_of_the_first_ones_rows()
    {
        using var host = new TestHost();
        await host.SignInAsync();
        await host.AddEmployeeAsync("EMP001", 3000m);
        var auth = host.Get<HRPayroll.Application.Services.IAuthenticationService>();
        await auth.SwitchCompanyAsync((await auth.CreateCompanyAsync("Second Pte Ltd", "")).Value.Id);
        // After switching to the new company, neither the employee list nor code numbering sees
        // the first company's EMP001.
        Assert.Empty(await host.Get<IEmployeeRepository>().GetAllAsync());
        Assert.Equal("EMP001", await host.Get<IEmployeeRepository>().GenerateNextEmployeeCodeAsync());
    }

    [Fact]
    public void File_log_writes_debug_and_above()
    {
        // The logs folder is not created here, so the provider has to create it when it first
        // writes.
        var path = Path.Combine(Directory.CreateTempSubdirectory("hrpayroll-log-").FullName, "logs", "masshr.log");
        // The factory lets Trace through, so dropping the trace message is the provider's own
        // filtering.
        using (var factory = LoggerFactory.Create(b => b.SetMinimumLevel(LogLevel.Trace).AddProvider(new FileLoggerProvider(path))))
        {
            var logger = factory.CreateLogger("Payroll");
            logger.LogTrace("hidden");
            logger.LogInformation("Payroll calculated");
            logger.LogError(new InvalidOperationException("boom"), "Failed");
        }
        var text = File.ReadAllText(path);
        Assert.Contains("[Information] Payroll: Payroll calculated", text);
        // The error entry carries the exception's type and message as well as the log text.
        Assert.Contains("System.InvalidOperationException: boom", text);
        Assert.DoesNotContain("hidden", text);
    }
}
