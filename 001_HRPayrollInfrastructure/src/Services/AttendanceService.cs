/*
 * Keeps one attendance record per employee per calendar date and fills it in two steps:
 * ClockInAsync creates or reuses the record and sets its status, and ClockOutAsync closes it and
 * derives worked and overtime hours. Both find the record through FindRecordAsync by date part
 * only, and each call saves on its own, so the bulk wrappers commit employee by employee. The
 * daily list, the monthly report, absence marking and the overtime total read or add records on
 * the same context. The monthly report takes its working-day count from the holiday service.
 */
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Application.Common.Models;
using HRPayroll.Application.DTOs;
using HRPayroll.Application.Services;
using HRPayroll.Domain.Entities;
using HRPayroll.Domain.Enums;
using HRPayroll.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRPayroll.Infrastructure.Services;

/// <summary>
/// Daily clock-in and clock-out. Worked hours run from clock-in to clock-out, and what passes a
/// normal working day is overtime, which the monthly payroll run pays.
/// </summary>
public class AttendanceService : IAttendanceService
{
    /// <summary>
    /// A clock-in strictly later than this time of day counts as Late, so 09:00:00 is Present and
    /// 09:00:01 is Late.
    /// </summary>
    private static readonly TimeSpan WorkDayStart = new(9, 0, 0);
    /// <summary>
    /// Hours above this in a single record become overtime, so nine and a half worked hours give
    /// 1.5 overtime hours.
    /// </summary>
    private const decimal NormalWorkingHours = 8m;

    private readonly HRPayrollDbContext _context;
    private readonly IEmployeeRepository _employeeRepo;
    private readonly IPublicHolidayService _holidayService;

    public AttendanceService(HRPayrollDbContext context, IEmployeeRepository employeeRepo, IPublicHolidayService holidayService)
    {
        _context = context;
        _employeeRepo = employeeRepo;
        _holidayService = holidayService;
    }

    /// <summary>
    /// One clock-in a day; a clock-in after the start of the working day is Late.
    /// </summary>
    public async Task<Result<AttendanceRecordDto>> ClockInAsync(int employeeId, DateTime clockInTime, CancellationToken ct = default)
    {
        var employee = await _employeeRepo.GetByIdAsync(employeeId, ct);
        // Inactive employees get the same not-found failure as missing ones, so they cannot clock
        // in.
        if (employee is null || !employee.IsActive)
            return Result.Failure<AttendanceRecordDto>($"Employee {employeeId} not found.");

        // A record can already exist without a clock-in, such as one AutoMarkAbsentAsync added as
        // Absent; it is reused and its status is overwritten below.
        var record = await FindRecordAsync(employeeId, clockInTime.Date, ct);
        if (record?.ClockIn is not null)
            return Result.Failure<AttendanceRecordDto>($"{employee.FullName} has already clocked in on {clockInTime:dd/MM/yyyy}.");

        if (record is null)
        {
            record = new AttendanceRecord { EmployeeId = employeeId, Date = clockInTime.Date };
            _context.AttendanceRecords.Add(record);
        }
        record.ClockIn = clockInTime;
        record.Status = clockInTime.TimeOfDay > WorkDayStart ? AttendanceStatus.Late : AttendanceStatus.Present;
        // Saving here, once per employee, means a bulk run keeps earlier clock-ins even when a
        // later one fails.
        await _context.SaveChangesAsync(ct);

        return Result.Success(ToDto(record, employee));
    }

    public async Task<Result<AttendanceRecordDto>> ClockOutAsync(int employeeId, DateTime clockOutTime, CancellationToken ct = default)
    {
        var employee = await _employeeRepo.GetByIdAsync(employeeId, ct);
        if (employee is null)
            return Result.Failure<AttendanceRecordDto>($"Employee {employeeId} not found.");

        // The record is found by the clock-out's own date, so a clock-out on a later calendar day
        // than its clock-in finds no open record and fails.
        var record = await FindRecordAsync(employeeId, clockOutTime.Date, ct);
        // One failure covers three cases: no record or no clock-in for the day, a clock-out
        // already set, and a clock-out time before the clock-in.
        if (record?.ClockIn is null || record.ClockOut is not null || clockOutTime < record.ClockIn)
            return Result.Failure<AttendanceRecordDto>($"{employee.FullName} has no open clock-in on {clockOutTime:dd/MM/yyyy}.");

        record.ClockOut = clockOutTime;
        // Hours are rounded to two places before overtime is taken: 09:10 to 17:30 is 8.3333
        // hours, stored as 8.33, which gives 0.33 overtime.
        record.WorkedHours = Math.Round((decimal)(clockOutTime - record.ClockIn.Value).TotalHours, 2);
        // Days shorter than the normal hours give zero overtime rather than a negative value.
        record.OvertimeHours = Math.Max(0m, record.WorkedHours - NormalWorkingHours);
        await _context.SaveChangesAsync(ct);

        return Result.Success(ToDto(record, employee));
    }

    public Task<Result<List<string>>> BulkClockInAsync(IEnumerable<int> employeeIds, DateTime clockInTime, CancellationToken ct = default)
        => BulkAsync(employeeIds, id => ClockInAsync(id, clockInTime, ct));

    public Task<Result<List<string>>> BulkClockOutAsync(IEnumerable<int> employeeIds, DateTime clockOutTime, CancellationToken ct = default)
        => BulkAsync(employeeIds, id => ClockOutAsync(id, clockOutTime, ct));

    /// <summary>
    /// Runs the call for each employee and collects one message per employee that failed.
    /// </summary>
    private static async Task<Result<List<string>>> BulkAsync(IEnumerable<int> employeeIds, Func<int, Task<Result<AttendanceRecordDto>>> call)
    {
        var errors = new List<string>();
        foreach (var id in employeeIds)
        {
            // Calls run one after another on the shared context, never in parallel, and each one
            // saves its own record.
            var result = await call(id);
            if (result.IsFailure) errors.Add(result.Error!);
        }
        // The result is always a success; an empty list means every employee succeeded, and an
        // empty id list also gives an empty list.
        return Result.Success(errors);
    }

    public async Task<List<AttendanceRecordDto>> GetDailyAttendanceAsync(DateTime date, CancellationToken ct = default)
    {
        // The employee is included so the DTO can carry the name and code; ordering by code
        // happens in memory after the query.
        var records = await _context.AttendanceRecords.Include(a => a.Employee)
            .Where(a => a.Date == date.Date)
            .ToListAsync(ct);
        return records.OrderBy(a => a.Employee.EmployeeCode).Select(a => ToDto(a, a.Employee)).ToList();
    }

    /// <summary>
    /// One row per active employee; working days exclude weekends and public holidays.
    /// </summary>
    public async Task<List<AttendanceReportDto>> GetMonthlyReportAsync(int year, int month, CancellationToken ct = default)
    {
        var start = new DateTime(year, month, 1);
        // End is midnight of the last day; record dates are stored as date only, so records on
        // that day still pass the <= test.
        var end = start.AddMonths(1).AddDays(-1);
        var workingDays = await _holidayService.CountWorkingDaysAsync(start, end, ct);
        var records = await _context.AttendanceRecords.Where(a => a.Date >= start && a.Date <= end).ToListAsync(ct);

        var report = new List<AttendanceReportDto>();
        foreach (var employee in await _employeeRepo.GetActiveEmployeesAsync(ct))
        {
            // Records are grouped in memory; an active employee with no records still gets a row
            // of zero counts and hours, and records of inactive employees are left out.
            var own = records.Where(a => a.EmployeeId == employee.Id).ToList();
            // Late days count both as present and in the late column, so present 20 with late 3
            // means 3 of the 20 present days were late.
            report.Add(new AttendanceReportDto(
                employee.Id, employee.FullName, employee.EmployeeCode, workingDays,
                own.Count(a => a.Status is AttendanceStatus.Present or AttendanceStatus.Late),
                own.Count(a => a.Status == AttendanceStatus.Absent),
                own.Count(a => a.Status == AttendanceStatus.Late),
                own.Count(a => a.Status == AttendanceStatus.OnLeave),
                own.Count(a => a.Status == AttendanceStatus.HalfDay),
                own.Sum(a => a.WorkedHours),
                own.Sum(a => a.OvertimeHours)));
        }
        return report;
    }

    /// <summary>
    /// Marks Absent every active employee with no record on the date; returns how many.
    /// </summary>
    public async Task<Result<int>> AutoMarkAbsentAsync(DateTime date, CancellationToken ct = default)
    {
        // Any record for the date, whatever its status, keeps an employee from being marked, so a
        // second run on the same date returns 0.
        var recorded = await _context.AttendanceRecords.Where(a => a.Date == date.Date).Select(a => a.EmployeeId).ToListAsync(ct);
        var absent = (await _employeeRepo.GetActiveEmployeesAsync(ct)).Where(e => !recorded.Contains(e.Id)).ToList();
        foreach (var employee in absent)
            _context.AttendanceRecords.Add(new AttendanceRecord { EmployeeId = employee.Id, Date = date.Date, Status = AttendanceStatus.Absent });
        // Saving runs even when nobody is absent, and the result is then 0.
        await _context.SaveChangesAsync(ct);
        return Result.Success(absent.Count);
    }

    public async Task<decimal> GetMonthlyOvertimeHoursAsync(int employeeId, int year, int month, CancellationToken ct = default)
    {
        var start = new DateTime(year, month, 1);
        // Here the month is the half-open range from the 1st up to, but not including, the 1st of
        // the next month.
        var end = start.AddMonths(1);
        var hours = await _context.AttendanceRecords
            .Where(a => a.EmployeeId == employeeId && a.Date >= start && a.Date < end)
            .Select(a => a.OvertimeHours)
            .ToListAsync(ct);
        // The sum runs in memory on the selected values, and a month with no records gives 0.
        return hours.Sum();
    }

    /// <summary>
    /// Callers pass a date already cut to its date part, so exact equality matches the stored Date.
    /// </summary>
    private Task<AttendanceRecord?> FindRecordAsync(int employeeId, DateTime date, CancellationToken ct)
        => _context.AttendanceRecords.FirstOrDefaultAsync(a => a.EmployeeId == employeeId && a.Date == date, ct);

    /// <summary>
    /// The status goes out as the enum member's name.
    /// </summary>
    private static AttendanceRecordDto ToDto(AttendanceRecord a, Employee e) => new(
        a.Id, a.EmployeeId, e.FullName, e.EmployeeCode, a.Date, a.ClockIn, a.ClockOut,
        a.Status.ToString(), a.WorkedHours, a.OvertimeHours, a.Remarks);
}
