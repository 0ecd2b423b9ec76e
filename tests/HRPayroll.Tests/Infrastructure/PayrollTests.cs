/*
 * Drives IPayrollCalculationService end to end. Employees are added through the host, a March 2026
 * run is calculated, and the run is read back through IPayrollRepository to check entries, payslip
 * lines and run totals. Further tests cover refusals and recalculation, finalization writing an
 * integration event and locking the period, and attendance records whose overtime reaches gross
 * pay. Each test uses a fresh TestHost, so runs, employees and events start empty.
 */
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Application.Services;
using HRPayroll.Domain.Entities;
using HRPayroll.Domain.Enums;
using HRPayroll.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace HRPayroll.Tests.Infrastructure;

/// <summary>
/// Jobs 8, 9 and 12: the payroll run, its finalization, and attendance overtime reaching it.
/// </summary>
public class PayrollTests
{
    [Fact]
    public async Task Payroll_run_computes_entries_and_totals()
    {
        using var host = new TestHost();
        await host.SignInAsync();
        await host.AddEmployeeAsync("E001", 5000m);

        Assert.True((await host.Get<IPayrollCalculationService>().CalculatePayrollAsync(2026, 3)).IsSuccess);

        var run = (await host.Get<IPayrollRepository>().GetByPeriodAsync(2026, 3))!;
        var entry = Assert.Single(run.Entries);
        Assert.Equal(PayrollStatus.Calculated, run.Status);
        // For 5000 basic, employee and employer CPF are 1000 and 850. Total deductions are
        // employee CPF plus SHG, 1000 + 4.50 = 1004.50, and net pay is 5000 - 1004.50 = 3995.50.
        // Employer CPF and SDL are not taken from net pay.
        Assert.Equal((5000m, 1000m, 850m, 11.25m, 4.50m, 1004.50m, 3995.50m), (entry.GrossPay, entry.EmployeeCpf, entry.EmployerCpf, entry.Sdl, entry.SelfHelpGroupContribution, entry.TotalDeductions, entry.NetPay));
        // Sorted by SortOrder, earnings come first, then deductions, then employer contributions.
        Assert.Equal(["Basic Salary", "Employee CPF", "SHG (CDAC)", "Employer CPF", "SDL"], entry.Lines.OrderBy(l => l.SortOrder).Select(l => l.ComponentName));
        Assert.Equal("Deduction", entry.Lines.Single(l => l.ComponentName == "SHG (CDAC)").LineType);
        // Run totals sum the entries, so with one employee they equal that entry's figures.
        Assert.Equal((1, 5000m, 3995.50m, 11.25m), (run.EmployeeCount, run.TotalGrossPay, run.TotalNetPay, run.TotalSdl));
    }

    [Fact]
    public async Task Payroll_rules_and_refusals()
    {
        using var host = new TestHost();
        await host.SignInAsync();
        var payroll = host.Get<IPayrollCalculationService>();
        // With no active employees, calculation fails with this message rather than creating an
        // empty run.
        Assert.Equal("No active employees found.", (await payroll.CalculatePayrollAsync(2026, 3)).Error);

        await host.AddEmployeeAsync("E001", 5000m, e => e.SalaryComponents.Add(new SalaryComponent { ComponentType = PayComponentType.Deduction, ComponentName = "Loan", Amount = 50m, EffectiveFrom = new DateTime(2024, 1, 1) }));
        await host.AddEmployeeAsync("E002", 3000m, e => { e.Nationality = Nationality.Foreigner; e.IsCpfApplicable = false; });
        await host.AddEmployeeAsync("E003", 3000m, e => e.DateJoined = new DateTime(2026, 4, 1));
        await payroll.CalculatePayrollAsync(2026, 3);
        // Calculating the same period twice succeeds and replaces the entries rather than adding a
        // second set.
        Assert.True((await host.Get<IPayrollCalculationService>().CalculatePayrollAsync(2026, 3)).IsSuccess);

        var run = (await host.Get<IPayrollRepository>().GetByPeriodAsync(2026, 3))!;
        Assert.Equal(2, run.Entries.Count); // recalculated, and E003 has not joined yet
        var withLoan = run.Entries.Single(e => e.BasicSalary == 5000m);
        // The 50 loan deduction adds to the usual deductions: 1004.50 + 50 = 1054.50, leaving 5000
        // - 1054.50 = 3945.50.
        Assert.Equal((1054.50m, 3945.50m), (withLoan.TotalDeductions, withLoan.NetPay));
        var foreigner = run.Entries.Single(e => e.BasicSalary == 3000m);
        // With CPF turned off, the foreigner pays no CPF or SHG, so net pay equals basic, while
        // SDL is still charged.
        Assert.Equal((0m, 0m, 7.50m, 3000m), (foreigner.EmployeeCpf, foreigner.SelfHelpGroupContribution, foreigner.Sdl, foreigner.NetPay));
    }

    [Fact]
    public async Task Finalize_records_the_integration_event_and_locks_the_run()
    {
        using var host = new TestHost();
        var user = await host.SignInAsync();
        await host.AddEmployeeAsync("E001", 5000m);
        await host.Get<IPayrollCalculationService>().CalculatePayrollAsync(2026, 3);
        var runId = (await host.Get<IPayrollRepository>().GetByPeriodAsync(2026, 3))!.Id;

        Assert.True((await host.Get<IPayrollCalculationService>().FinalizePayrollAsync(runId)).IsSuccess);

        using var scope = host.Provider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<HRPayrollDbContext>();
        var run = await db.PayrollRuns.SingleAsync();
        Assert.Equal(PayrollStatus.Finalized, run.Status);
        Assert.NotNull(run.FinalizedAt);
        var evt = await db.IntegrationEvents.SingleAsync();
        // The event is stamped with the signed-in user's company and starts as Pending.
        Assert.Equal(("PayrollFinalized", "CriticalAccounting", "Pending", user.CompanyId), (evt.EventType, evt.TargetApp, evt.Status, evt.CompanyId));
        // The payload is JSON holding the run total, with the decimal written as 3995.5.
        Assert.Contains("\"TotalNetPay\":3995.5", evt.Payload);

        // A finalized run cannot be finalized again, and its period can no longer be recalculated.
        Assert.True((await host.Get<IPayrollCalculationService>().FinalizePayrollAsync(runId)).IsFailure);
        Assert.Equal("Payroll for 03/2026 is already in status: Finalized", (await host.Get<IPayrollCalculationService>().CalculatePayrollAsync(2026, 3)).Error);
    }

    [Fact]
    public async Task Attendance_clock_in_out_reports_and_overtime_pay()
    {
        using var host = new TestHost();
        await host.SignInAsync();
        var e1 = await host.AddEmployeeAsync("E001", 3000m);
        var e2 = await host.AddEmployeeAsync("E002", 3000m);
        var attendance = host.Get<IAttendanceService>();
        var day = new DateTime(2026, 3, 2);

        // Clocking in at 08:54 counts as Present.
        Assert.Equal("Present", (await attendance.ClockInAsync(e1.Id, day.AddHours(8.9))).Value.Status);
        // A second clock-in on the same day fails, as does clocking out an employee who never
        // clocked in.
        Assert.True((await attendance.ClockInAsync(e1.Id, day.AddHours(10))).IsFailure);
        Assert.True((await attendance.ClockOutAsync(e2.Id, day.AddHours(18))).IsFailure);
        var clockedOut = (await attendance.ClockOutAsync(e1.Id, day.AddHours(19.9))).Value;
        // From 08:54 to 19:54 is 11 hours worked, of which 3 are overtime: 11 - 8.
        Assert.Equal((11m, 3m), (clockedOut.WorkedHours, clockedOut.OvertimeHours));

        // The unknown id 999 is skipped rather than failing the batch, so only e2's record comes
        // back.
        var bulk = await attendance.BulkClockInAsync([e2.Id, 999], day.AddDays(1).AddHours(9.5));
        Assert.Single(bulk.Value);
        // A 09:30 clock-in is marked Late.
        Assert.Equal("Late", Assert.Single(await attendance.GetDailyAttendanceAsync(day.AddDays(1))).Status);
        // Only e2 lacked a record on 2 March, so exactly one absence is marked.
        Assert.Equal(1, (await attendance.AutoMarkAbsentAsync(day)).Value);
        Assert.Equal(3m, await attendance.GetMonthlyOvertimeHoursAsync(e1.Id, 2026, 3));

        var report = await attendance.GetMonthlyReportAsync(2026, 3);
        var row = report.Single(r => r.EmployeeId == e2.Id);
        // March 2026 has 22 weekdays; e2's late day counts as both present and late, and the
        // auto-marked day as absent.
        Assert.Equal((22, 1, 1, 1), (row.TotalWorkingDays, row.PresentDays, row.AbsentDays, row.LateDays));

        await host.Get<IPayrollCalculationService>().CalculatePayrollAsync(2026, 3);
        var run = (await host.Get<IPayrollRepository>().GetByPeriodAsync(2026, 3))!;
        var entry = run.Entries.Single(e => e.EmployeeId == e1.Id);
        // The 3 overtime hours reach the payroll entry: gross pay is 3000 + 70.80 = 3070.80.
        Assert.Equal((3m, 70.80m, 3070.80m), (entry.OvertimeHours, entry.OvertimeAmount, entry.GrossPay));
    }
}
