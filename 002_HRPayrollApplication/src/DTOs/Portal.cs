/*
 * Immutable records that carry employee-portal data: leave balances per leave type, notifications,
 * and one payroll line's pay, contribution and deduction amounts.
 */
using HRPayroll.Domain.Enums;
namespace HRPayroll.Application.DTOs;

public record LeaveBalanceDto(
	LeaveType LeaveType,
	string LeaveTypeName,
	decimal Entitled,
	decimal CarriedForward,
	decimal Used,
	decimal Pending,
	decimal Balance);

/// <summary>
/// DueDate is nullable, so a notification may have no deadline.
/// </summary>
public record NotificationDto(
	int Id,
	string Title,
	string Message,
	string Category,
	DateTime? DueDate,
	bool IsRead,
	DateTime CreatedAt);

/// <summary>
/// Totals are stored as given; these records never check that GrossPay or NetPay match their parts.
/// </summary>
public record PayrollEntryDto(
	int Id,
	int EmployeeId,
	string EmployeeCode,
	string EmployeeName,
	decimal BasicSalary,
	decimal TotalAllowances,
	decimal OvertimeAmount,
	decimal BonusAmount,
	decimal ClaimsAmount,
	decimal GrossPay,
	decimal EmployeeCpf,
	decimal EmployerCpf,
	decimal Sdl,
	decimal SelfHelpGroupContribution,
	decimal TotalDeductions,
	decimal NetPay);
