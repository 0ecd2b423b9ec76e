/*
 * Exercises the leave service and the public holiday service, each test on a fresh TestHost after
 * signing in. Each leave test first stores a 2026 annual leave entitlement through its own
 * DbContext scope. It then submits requests built by Request and reads the balance back as a
 * (Used, Pending, Balance) tuple, so a whole state compares in one assertion. Balances are
 * followed through submit, approve, reject and cancel. The holiday test checks listing, date
 * lookup, working-day counts and that seeding a year twice adds nothing.
 */
using HRPayroll.Application.Services;
using HRPayroll.Domain.Entities;
using HRPayroll.Domain.Enums;
using HRPayroll.Infrastructure.Persistence;
using Microsoft.Extensions.DependencyInjection;

namespace HRPayroll.Tests.Infrastructure;

/// <summary>
/// Jobs 10 and 11: leave requests and public holidays.
/// </summary>
public class LeaveAndHolidayTests
{
    /// <summary>
    /// Writes through a scope of its own so the row is saved before any service reads it, and
    /// returns the employee id unchanged so the call can wrap AddEmployeeAsync inline.
    /// </summary>
    private static async Task<int> AddEntitlementAsync(TestHost host, int employeeId, decimal days)
    {
        using var scope = host.Provider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<HRPayrollDbContext>();
        db.LeaveEntitlements.Add(new LeaveEntitlement { EmployeeId = employeeId, LeaveType = LeaveType.AnnualLeave, Year = 2026, EntitledDays = days });
        await db.SaveChangesAsync();
        return employeeId;
    }

    /// <summary>
    /// The end date counts the start day, so 3 days runs from 2 to 4 March 2026; NumberOfDays is
    /// set directly rather than derived from the dates.
    /// </summary>
    private static LeaveRequest Request(int employeeId, decimal days) => new()
    {
        EmployeeId = employeeId, LeaveType = LeaveType.AnnualLeave, StartDate = new DateTime(2026, 3, 2), EndDate = new DateTime(2026, 3, 2).AddDays((double)days - 1), NumberOfDays = days
    };

    private static async Task<(decimal Used, decimal Pending, decimal Balance)> BalanceAsync(TestHost host, int employeeId)
    {
        var b = await host.Get<ILeaveService>().GetLeaveBalanceAsync(employeeId, LeaveType.AnnualLeave, 2026);
        return (b.Used, b.Pending, b.Balance);
    }

    [Fact]
    public async Task Leave_request_is_submitted_and_approved()
    {
        using var host = new TestHost();
        await host.SignInAsync();
        var id = await AddEntitlementAsync(host, (await host.AddEmployeeAsync("E001", 3000m)).Id, 14m);
        var request = Request(id, 3m);

        Assert.True((await host.Get<ILeaveService>().SubmitLeaveRequestAsync(request)).IsSuccess);
        // Submitting only reserves the days: 3 are pending while the balance stays at the full 14.
        Assert.Equal((0m, 3m, 14m), await BalanceAsync(host, id));
        // request.Id is read after submitting, so submission fills in the Id on the same object
        // passed in.
        Assert.True((await host.Get<ILeaveService>().ApproveLeaveRequestAsync(request.Id, 1)).IsSuccess);
        // Approval moves the 3 days from pending to used and takes them off the balance: 14 - 3 =
        // 11.
        Assert.Equal((3m, 0m, 11m), await BalanceAsync(host, id));
    }

    [Fact]
    public async Task Leave_rules_and_refusals()
    {
        using var host = new TestHost();
        await host.SignInAsync();
        var id = await AddEntitlementAsync(host, (await host.AddEmployeeAsync("E001", 3000m)).Id, 5m);
        var leave = host.Get<ILeaveService>();

        // Six days against an entitlement of 5 is refused, and a leave type with no entitlement
        // row is refused with a different message.
        Assert.StartsWith("Insufficient leave balance", (await leave.SubmitLeaveRequestAsync(Request(id, 6m))).Error);
        var other = Request(id, 1m);
        other.LeaveType = LeaveType.SickLeave;
        Assert.StartsWith("No leave entitlement", (await leave.SubmitLeaveRequestAsync(other)).Error);

        var rejected = Request(id, 2m);
        await leave.SubmitLeaveRequestAsync(rejected);
        Assert.True((await host.Get<ILeaveService>().RejectLeaveRequestAsync(rejected.Id, "Busy month")).IsSuccess);
        // Once rejected, a request can be neither approved nor cancelled.
        Assert.True((await host.Get<ILeaveService>().ApproveLeaveRequestAsync(rejected.Id)).IsFailure);
        Assert.True((await host.Get<ILeaveService>().CancelLeaveRequestAsync(rejected.Id)).IsFailure);

        var cancelled = Request(id, 2m);
        await host.Get<ILeaveService>().SubmitLeaveRequestAsync(cancelled);
        await host.Get<ILeaveService>().ApproveLeaveRequestAsync(cancelled.Id);
        // An approved request can no longer be rejected, and its days already count: 2 used leaves
        // 5 - 2 = 3.
        Assert.True((await host.Get<ILeaveService>().RejectLeaveRequestAsync(cancelled.Id, "late")).IsFailure);
        Assert.Equal((2m, 0m, 3m), await BalanceAsync(host, id));
        // Cancelling an approved request returns its days, bringing the balance back to 5.
        Assert.True((await host.Get<ILeaveService>().CancelLeaveRequestAsync(cancelled.Id)).IsSuccess);
        Assert.Equal((0m, 0m, 5m), await BalanceAsync(host, id));

        var half = Request(id, 1m);
        half.IsHalfDay = true;
        await host.Get<ILeaveService>().SubmitLeaveRequestAsync(half);
        // Submitting a half-day request rewrites NumberOfDays from 1 to 0.5.
        Assert.Equal(0.5m, half.NumberOfDays);
        // 2 March 2026 is a Monday, so 2 to 8 March holds five weekdays; with the half-day flag
        // the same range counts 0.5.
        Assert.Equal(5m, await leave.CalculateWorkingDaysAsync(new DateTime(2026, 3, 2), new DateTime(2026, 3, 8), false));
        Assert.Equal(0.5m, await leave.CalculateWorkingDaysAsync(new DateTime(2026, 3, 2), new DateTime(2026, 3, 8), true));
    }

    [Fact]
    public async Task Public_holidays_are_listed_counted_and_seeded_once()
    {
        using var host = new TestHost();
        await host.SignInAsync();
        var holidays = host.Get<IPublicHolidayService>();
        // The 2026 holidays are listed without any seeding call, so the host starts with them in
        // place.
        Assert.Equal(14, (await holidays.GetHolidaysForYearAsync(2026)).Count);
        Assert.True(await holidays.IsPublicHolidayAsync(new DateTime(2026, 8, 10)));
        Assert.False(await holidays.IsPublicHolidayAsync(new DateTime(2026, 8, 11)));
        // 3 to 16 August 2026 holds ten weekdays, and Monday 10 August is a holiday, leaving 9; a
        // start after the end gives 0 rather than failing.
        Assert.Equal(9, await holidays.CountWorkingDaysAsync(new DateTime(2026, 8, 3), new DateTime(2026, 8, 16)));
        Assert.Equal(0, await holidays.CountWorkingDaysAsync(new DateTime(2026, 8, 16), new DateTime(2026, 8, 3)));

        await holidays.SeedHolidaysForYearAsync(2025);
        // The second seed, made through another service instance, adds no duplicates, so 2025
        // still lists 12.
        await host.Get<IPublicHolidayService>().SeedHolidaysForYearAsync(2025);
        Assert.Equal(12, (await host.Get<IPublicHolidayService>().GetHolidaysForYearAsync(2025)).Count);
    }
}
