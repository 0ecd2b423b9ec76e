/*
 * Immutable positional record holding one employee's attendance entry for a single date, with its
 * status as text.
 */
using HRPayroll.Domain.Enums;
using HRPayroll.Domain.Entities;

namespace HRPayroll.Application.DTOs;

public record AttendanceRecordDto(int Id, int EmployeeId, string EmployeeName, string EmployeeCode, DateTime Date, DateTime? ClockIn, DateTime? ClockOut, string Status, decimal WorkedHours, decimal OvertimeHours, string? Remarks);
