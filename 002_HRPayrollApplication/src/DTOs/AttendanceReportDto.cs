/*
 * Immutable record summarizing one employee's attendance as day counts per category and totals of
 * worked and overtime hours.
 */
using HRPayroll.Domain.Enums;
using HRPayroll.Domain.Entities;

namespace HRPayroll.Application.DTOs;

public record AttendanceReportDto(int EmployeeId, string EmployeeName, string EmployeeCode, int TotalWorkingDays, int PresentDays, int AbsentDays, int LateDays, int LeaveDays, int HalfDays, decimal TotalWorkedHours, decimal TotalOvertimeHours);
