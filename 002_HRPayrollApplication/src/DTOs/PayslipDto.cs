/*
 * Holds everything one payslip shows as init-only record data: company, period, employee, itemised
 * lines, totals, masked banking, year-to-date figures and leave balances. Nothing here computes or
 * checks values; whoever builds it sets them all.
 */
namespace HRPayroll.Application.DTOs;

public record PayslipDto
{
    // Company
    public string CompanyName { get; init; } = "";
    public string CompanyUen { get; init; } = "";
    public string CompanyAddress { get; init; } = "";

    // Payroll period
    public int PayrollYear { get; init; }
    public int PayrollMonth { get; init; }
    public DateTime PayDate { get; init; }

    // Employee
    public string EmployeeCode { get; init; } = "";
    public string EmployeeName { get; init; } = "";
    public string NricMasked { get; init; } = "";
    public string Department { get; init; } = "";
    public string Designation { get; init; } = "";
    public DateTime DateJoined { get; init; }

    // Earnings breakdown
    public List<PayslipLineDto> Earnings { get; init; } = new();
    /// <summary>
    /// The line lists start empty rather than null, so a payslip with no items can be iterated
    /// without a null check.
    /// </summary>
    public List<PayslipLineDto> Deductions { get; init; } = new();
    public List<PayslipLineDto> EmployerContributions { get; init; } = new();

    // Totals
    public decimal TotalEarnings { get; init; }
    public decimal TotalDeductions { get; init; }
    /// <summary>
    /// These are stored as given; nothing here ties NetPay or the two totals to the sums of the
    /// line lists.
    /// </summary>
    public decimal NetPay { get; init; }

    // Banking (masked)
    public string BankName { get; init; } = "";
    public string AccountNumberMasked { get; init; } = "";
    /// <summary>
    /// Keeps "Bank Transfer" unless the builder sets another mode.
    /// </summary>
    public string PaymentMode { get; init; } = "Bank Transfer";

    // YTD
    public decimal YtdGrossEarnings { get; init; }
    public decimal YtdEmployeeCpf { get; init; }
    public decimal YtdEmployerCpf { get; init; }
    public decimal YtdNetPay { get; init; }

    // Leave balance
    public decimal AnnualLeaveBalance { get; init; }
    public decimal MedicalLeaveBalance { get; init; }
    public decimal HospitalizationLeaveBalance { get; init; }
}

/// <summary>
/// One labelled amount; this same shape serves earnings, deductions and employer contributions.
/// </summary>
public record PayslipLineDto(string Description, decimal Amount);
