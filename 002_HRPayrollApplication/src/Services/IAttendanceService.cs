/*
 * Handles attendance. Employees are clocked in and out one at a time or in bulk, daily records and
 * monthly reports can be read, absences are auto-marked for a date, and overtime hours are summed
 * for a month. Single clock actions return the resulting record inside a Result. Bulk actions
 * return a Result holding a list of strings. AutoMarkAbsentAsync returns an int inside its Result.
 */
using HRPayroll.Application.Common.Models;
using HRPayroll.Application.DTOs;
using HRPayroll.Domain.Enums;

namespace HRPayroll.Application.Services;

public interface IAttendanceService
{
    Task<Result<AttendanceRecordDto>> ClockInAsync(int employeeId, DateTime clockInTime, CancellationToken ct = default);
    Task<Result<AttendanceRecordDto>> ClockOutAsync(int employeeId, DateTime clockOutTime, CancellationToken ct = default);
    Task<Result<List<string>>> BulkClockInAsync(IEnumerable<int> employeeIds, DateTime clockInTime, CancellationToken ct = default);
    Task<Result<List<string>>> BulkClockOutAsync(IEnumerable<int> employeeIds, DateTime clockOutTime, CancellationToken ct = default);
    Task<List<AttendanceRecordDto>> GetDailyAttendanceAsync(DateTime date, CancellationToken ct = default);
    Task<List<AttendanceReportDto>> GetMonthlyReportAsync(int year, int month, CancellationToken ct = default);
    Task<Result<int>> AutoMarkAbsentAsync(DateTime date, CancellationToken ct = default);
    Task<decimal> GetMonthlyOvertimeHoursAsync(int employeeId, int year, int month, CancellationToken ct = default);
}
